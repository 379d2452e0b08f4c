/*
 * Holds one beam's aggregated design-check results as public fields and computes nothing, so the
 * Max values, Ok flags, Designed and Status stay at zero, false or null until assigned.
 */
namespace MIBEZO
{
    /// <summary>
    /// One beam row for the project-wide design-check view.
    /// </summary>
    public sealed class BeamDesignProjectSummaryRow
    {
        public int JaezIndex;
        public string BeamName;
        public string StoryName;
        public int Spans;
        public double MaxAsReqTop;
        public double MaxAsProvTop;
        public double MaxAsReqBot;
        public double MaxAsProvBot;
        /// <summary>
        /// Not calculated from the As fields in this class.
        /// </summary>
        public double MaxUtilTop;
        public double MaxUtilBot;
        public double MaxVuKN;
        public double MaxTuKNm;
        public double MaxAl;
        public double MaxDeltaLtMm;
        public double MaxCrackWmm;
        public double MaxLdMm;
        public bool FlexOk;
        public bool ShearOk;
        public bool DeflOk;
        public bool CrackOk;
        public bool SeismicOk;
        public bool Designed;
        public string Status;
    }
}
