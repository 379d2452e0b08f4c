/*
 * Pairs a SeismicLatField with a caption and a read-only flag; Of builds rows with ReadOnly false
 * and Ro builds rows with ReadOnly true.
 */
namespace MIBEZO
{
    internal struct SeismicLatRow
    {
        public SeismicLatField Field;
        public string Caption;
        public bool ReadOnly;

        public static SeismicLatRow Of(SeismicLatField field, string caption) { return new SeismicLatRow { Field = field, Caption = caption, ReadOnly = false }; }
        public static SeismicLatRow Ro(SeismicLatField field, string caption) { return new SeismicLatRow { Field = field, Caption = caption, ReadOnly = true }; }
    }
}
