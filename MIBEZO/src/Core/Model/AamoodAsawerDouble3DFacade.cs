/*
 * Exposes either the X or the Y coordinate (fixed once by isX) of the tie points of a
 * StructuralAamoodElement as a three-index array of span, tie and corner, where span and corner
 * count from 1 and the tie index from 0. Reads give 0.0 for any index outside that range or the
 * stored lists. Writes ignore invalid indices and call EnsureSpan and LegacyListHelper.EnsureCount
 * before indexing into the lists.
 */
using MIBEZO.Classes;
using System;
using System.Collections.Generic;

namespace MIBEZO.Core.Model
{
    /// <summary>
    /// ArrayDouble3D für TiePoint.X / TiePoint.Y je Span/Tab/Ecke; 1-basierte Indizes (Span, Tab, Ecke).
    /// </summary>
    public sealed class AamoodAsawerDouble3DFacade
    {
        private readonly StructuralAamoodElement _element;
        private readonly bool _isX;

        public AamoodAsawerDouble3DFacade(StructuralAamoodElement element, bool isX)
        {
            _element = element;
            _isX = isX;
        }

        public double this[int spanLegacy, int tieIndex, int cornerLegacy]
        {
            get
            {
                if (spanLegacy < 1 || tieIndex < 0 || cornerLegacy < 1)
                    return 0.0;

                List<StructuralAamoodTie> ties = _element.EnsureSpan(spanLegacy).Ties;
                if (tieIndex >= ties.Count)
                    return 0.0;

                List<StructuralAamoodTiePoint> pts = ties[tieIndex].Points;
                int zi = cornerLegacy - 1;
                if (zi < 0 || zi >= pts.Count)
                    return 0.0;

                return _isX ? pts[zi].X : pts[zi].Y;
            }
            set
            {
                if (spanLegacy < 1 || tieIndex < 0 || cornerLegacy < 1)
                    return;

                StructuralAamoodSpan span = _element.EnsureSpan(spanLegacy);
                // Ties are zero-based, so reaching tieIndex needs tieIndex + 1 entries, while the
                // 1-based corner number is itself the count that Points[cornerLegacy - 1] needs.
                LegacyListHelper.EnsureCount(span.Ties, tieIndex + 1, () => new StructuralAamoodTie());
                StructuralAamoodTie tie = span.Ties[tieIndex];
                LegacyListHelper.EnsureCount(tie.Points, cornerLegacy, () => new StructuralAamoodTiePoint());
                int zi = cornerLegacy - 1;
                if (_isX)
                    tie.Points[zi].X = value;
                else
                    tie.Points[zi].Y = value;
            }
        }

        public void CopyFrom(double[,,] source)
        {
            if (source == null)
                return;

            // Index 0 of the span and corner dimensions is skipped to match the indexer: a
            // double[3,2,4] copies spans 1..2, ties 0..1 and corners 1..3, twelve values in all.
            for (int span = 1; span < source.GetLength(0); span++)
                for (int tie = 0; tie < source.GetLength(1); tie++)
                    for (int corner = 1; corner < source.GetLength(2); corner++)
                        this[span, tie, corner] = source[span, tie, corner];
        }
    }
}
