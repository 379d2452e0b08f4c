namespace MIBEZO.Core.Model
{
    /// <summary>
    /// Plan/elevation görünüm hit kinds: structural kinds (1..4) and graphic kinds (10..17).
    /// </summary>
    public static class GraphicViewKinds
    {
        /// <summary>
        /// Structural kinds are 1..4 and graphic kinds 10..17; keep the two ranges apart so both
        /// predicates stay disjoint.
        /// </summary>
        public const int Frame = 1;
        public const int Shell = 2;
        public const int ArchWall = 3;
        public const int Railing = 4;

        /// <summary>Plan line.</summary>
        public const int Line = 10;

        /// <summary>Plan arch.</summary>
        public const int Arch = 11;

        /// <summary>Plan circle.</summary>
        public const int Circle = 12;

        /// <summary>Plan ellipse.</summary>
        public const int Ellipse = 13;

        /// <summary>Plan arch ellipse.</summary>
        public const int ArchEllipse = 14;

        /// <summary>Plan text.</summary>
        public const int Text = 15;

        /// <summary>Plan linear dimension.</summary>
        public const int Dimension = 16;

        /// <summary>Plan region.</summary>
        public const int Region = 17;

        /// <summary>
        /// An explicit list instead of a range check, so values 18 and up or gaps are never treated
        /// as graphic.
        /// </summary>
        public static bool IsGraphicKind(int kind)
        {
            return kind == Line || kind == Arch || kind == Circle || kind == Ellipse
                || kind == ArchEllipse || kind == Text || kind == Dimension || kind == Region;
        }

        public static bool IsStructuralKind(int kind)
        {
            return kind == Frame
                || kind == Shell
                || kind == ArchWall
                || kind == Railing;
        }
    }
}
