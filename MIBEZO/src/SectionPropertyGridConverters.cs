/*
 * Supplies the types a PropertyGrid uses to edit a section. A string converter limits a property
 * to a drop-down of material names. Expandable reinforcement objects show a summary text in the
 * grid when collapsed. SectionCageBars nests four SectionEdgeBar values and sums their counts with
 * four fixed corner bars.
 */
using System.Collections.Generic;
using System.ComponentModel;

namespace MIBEZO
{
    public class ConcreteMaterialConverter : StringConverter
    {
        /// <summary>
        /// Returning true here and from GetStandardValuesExclusive makes the grid offer a drop-down
        /// and accept only values from that list.
        /// </summary>
        public override bool GetStandardValuesSupported(ITypeDescriptorContext context)
        {
            return true;
        }

        public override bool GetStandardValuesExclusive(ITypeDescriptorContext context)
        {
            return true;
        }

        public override StandardValuesCollection GetStandardValues(ITypeDescriptorContext context)
        {
            // Passes 1 as the material type filter, so only materials whose MType is 1 are
            // offered.
            return new StandardValuesCollection(MaterialNames(1));
        }

        /// <summary>
        /// Scans material indices 1 to Material.Number through EnsureMaterial, skipping null
        /// entries and empty names. Names are added in index order, and duplicates are kept.
        /// </summary>
        public static List<string> MaterialNames(int mType)
        {
            List<string> names = new List<string>();

            for (int i = 1; i <= Material.Number; i++)
            {
                MIBEZO.Classes.StructuralMaterial m = MIBEZO.Core.Model.MaterialStoreAccess.EnsureMaterial(i);
                if (m != null && !string.IsNullOrEmpty(m.Name) && m.MType == mType)
                    names.Add(m.Name);
            }

            return names;
        }
    }

    /// <summary>
    /// ExpandableObjectConverter lets the grid open Number and Size as child rows, and
    /// NotifyParentProperty refreshes the parent's summary when either changes.
    /// </summary>
    [TypeConverter(typeof(ExpandableObjectConverter))]
    public class SectionEdgeBar
    {
        public SectionEdgeBar()
        {
        }

        public SectionEdgeBar(int number, int size)
        {
            Number = number;
            Size = size;
        }

        [DisplayName("Number of bars")]
        [NotifyParentProperty(true)]
        public int Number { get; set; }

        [DisplayName("Bar size")]
        [NotifyParentProperty(true)]
        public int Size { get; set; }

        /// <summary>
        /// Example: Number 3 and Size 20 display as 3 20 bars.
        /// </summary>
        public override string ToString()
        {
            return Number + " " + Size + " bars";
        }
    }

    [TypeConverter(typeof(ExpandableObjectConverter))]
    public class SectionCageBars
    {
        [DisplayName("Tie Bar")]
        [NotifyParentProperty(true)]
        public int TieBar { get; set; }

        [DisplayName("Corner Bar 1")]
        public int CornerBar1 { get; set; }

        [DisplayName("Corner Bar 2")]
        public int CornerBar2 { get; set; }

        [DisplayName("Corner Bar 3")]
        public int CornerBar3 { get; set; }

        [DisplayName("Corner Bar 4")]
        public int CornerBar4 { get; set; }

        [DisplayName("Edge Bar 1")]
        [NotifyParentProperty(true)]
        public SectionEdgeBar EdgeBar1 { get; set; }

        [DisplayName("Edge Bar 2")]
        [NotifyParentProperty(true)]
        public SectionEdgeBar EdgeBar2 { get; set; }

        [DisplayName("Edge Bar 3")]
        [NotifyParentProperty(true)]
        public SectionEdgeBar EdgeBar3 { get; set; }

        [DisplayName("Edge Bar 4")]
        [NotifyParentProperty(true)]
        public SectionEdgeBar EdgeBar4 { get; set; }

        /// <summary>
        /// Always counts four corner bars, plus the Number of each edge that is set; edges of 2, 2,
        /// 3 and null give 4 + 7 = 11.
        /// </summary>
        public int TotalBars()
        {
            int total = 4;
            if (EdgeBar1 != null) total += EdgeBar1.Number;
            if (EdgeBar2 != null) total += EdgeBar2.Number;
            if (EdgeBar3 != null) total += EdgeBar3.Number;
            if (EdgeBar4 != null) total += EdgeBar4.Number;
            return total;
        }

        public override string ToString()
        {
            return TotalBars() + " bars";
        }
    }
}
