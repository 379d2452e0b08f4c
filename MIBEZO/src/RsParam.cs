namespace MIBEZO {
    /// <summary>
    /// Each factory below fills only the fields its kind uses, so a number entry has a Slot but
    /// null Items, and a combo entry has Items but a default Slot.
    /// </summary>
    internal sealed class RsParam {
        public string   Caption;
        public RsKind   Kind;
        public RsSlot   Slot;
        public string[] Items;
        public bool     ReadOnly;

        public static RsParam Num(string caption, RsSlot slot) =>
            new RsParam { Caption = caption, Kind = RsKind.Number, Slot = slot };

        /// <summary>
        /// Differs from Num only by setting ReadOnly; every other factory leaves it false.
        /// </summary>
        public static RsParam NumRo(string caption, RsSlot slot) =>
            new RsParam { Caption = caption, Kind = RsKind.Number, Slot = slot, ReadOnly = true };

        /// <summary>
        /// Because of params, calling with no items gives an empty Items array rather than null.
        /// </summary>
        public static RsParam Site(string caption, params string[] items) =>
            new RsParam { Caption = caption, Kind = RsKind.SiteCombo, Items = items };

        public static RsParam Extra(string caption, params string[] items) =>
            new RsParam { Caption = caption, Kind = RsKind.ExtraCombo, Items = items };
    }
}
