/*
 * Exposes the dimension-style list of the shared structural model through static members. Number
 * reads the style count from StructuralModelStore.Instance and, on assignment, trims the list and
 * then calls DimensionStyleStoreAccess.EnsureCapacity. Each remaining field pairs a read lambda
 * with a write lambda for one property of a style entry.
 */
using System;
using MIBEZO.Core.Model;
namespace MIBEZO
{
    internal class DimentionStyle
    {
        /// <summary>
        /// Reading goes straight to the singleton store's model, so the count always matches the
        /// live list rather than a cached copy.
        /// </summary>
        public static int Number { get { return StructuralModelStore.Instance.Model.DimensionStyles.Count; } set { var m = StructuralModelStore.Instance.Model.DimensionStyles; while (m.Count > Math.Max(0, value)) m.RemoveAt(m.Count); DimensionStyleStoreAccess.EnsureCapacity(value); } }
        /// <summary>
        /// Properties whose values are integers use DimensionStyleInt1D, and ArrowSize and Position
        /// use DimensionStyleDouble1D, matching the property's numeric type.
        /// </summary>
        public static readonly DimensionStyleInt1D ArrowHeads1 = new DimensionStyleInt1D(x=> x.ArrowHeads1, (x,v)=>x.ArrowHeads1=v);
        public static readonly DimensionStyleInt1D ArrowHeads2 = new DimensionStyleInt1D(x=> x.ArrowHeads2, (x,v)=>x.ArrowHeads2=v);
        public static readonly DimensionStyleInt1D TextHeight = new DimensionStyleInt1D(x=> x.TextHeight, (x,v)=>x.TextHeight=v);
        public static readonly DimensionStyleInt1D TextHPlacement = new DimensionStyleInt1D(x=> x.TextHPlacement, (x,v)=>x.TextHPlacement=v);
        public static readonly DimensionStyleDouble1D ArrowSize = new DimensionStyleDouble1D(x=> x.ArrowSize, (x,v)=>x.ArrowSize=v);
        public static readonly DimensionStyleInt1D Round = new DimensionStyleInt1D(x=> x.Round, (x,v)=>x.Round=v);
        public static readonly DimensionStyleInt1D InLayer = new DimensionStyleInt1D(x=> x.InLayer, (x,v)=>x.InLayer=v);
        public static readonly DimensionStyleDouble1D Position = new DimensionStyleDouble1D(x=> x.Position, (x,v)=>x.Position=v);
        public static readonly DimensionStyleInt1D Style = new DimensionStyleInt1D(x=> x.Style, (x,v)=>x.Style=v);
    }
}
