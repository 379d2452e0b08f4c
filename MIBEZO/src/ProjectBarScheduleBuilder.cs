/*
 * Holds the shared bar schedule as plain data: one row per bar or other labelled line, with its
 * counts, lengths, weights and shape points. The model groups the rows with the diameters that get
 * weight columns and a grand total in tons.
 */
using System.Collections.Generic;

namespace MIBEZO
{
    /// <summary>Shared bar schedule model.</summary>
    public sealed class ProjectBarScheduleRow
    {
        public ProjectBarScheduleRowKind Kind;
        public string StoryName;
        public string BeamName;
        public int BarIndex;
        public int BarCount;
        public int DiameterMm;
        public string BarLabel;
        public int TotalCount;
        public int MaterialId;
        public string MaterialName;
        public double LengthM;
        public double UnitWeightTonPerM;
        public double WeightTon;
        public double[] PointX;
        public double[] PointZ;
        public double[] SegLength;
        public int PointCount;
        public bool IsStirrup;
        public int JaezIndex;
        /// <summary>
        /// Both similarity factors start at 1, not the int default of 0.
        /// </summary>
        public int SimilarStories = 1;
        public int SimilarBeams = 1;
    }

    public sealed class ProjectBarScheduleModel
    {
        public List<ProjectBarScheduleRow> Rows = new List<ProjectBarScheduleRow>();
        /// <summary>
        /// The order of this list sets the order of the diameter weight columns.
        /// </summary>
        public List<int> DiameterColumns = new List<int>();
        public double GrandTotalTon;
    }
}
