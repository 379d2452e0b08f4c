using System;
using System.Collections.Generic;

namespace MIBEZO
{
    /// <summary>Thrown by the server for invalid/not-found/busy conditions so the
    /// wrapper can map it onto the shared error subcode without sniffing text.</summary>
    public sealed class FoundationQueryException : InvalidOperationException
    {
        public FoundationQueryErrorCode Code { get; private set; }

        public FoundationQueryException(FoundationQueryErrorCode code, string message)
            : base(message)
        {
            Code = code;
        }
    }

    /// <summary>Defaults left at 0 mean "not resolved yet" and must NOT be consumed
    /// as real geometry.</summary>
    public sealed class FootingSectionData
    {
        /// <summary>
        /// A value of 0 here, as in the other fields, may mean the section is not resolved yet.
        /// </summary>
        public int SectionIndex { get; set; }
        public string Name { get; set; }
        public double Thickness { get; set; }      // m
        public int ModelingType { get; set; }      // AMS_ShellModType
        public int MaterialIndex { get; set; }
        public int RebarMaterialIndex { get; set; }
        public int SoilIndex { get; set; }
        /// <summary>
        /// Ignore this value when BaseLevelAuto is true.
        /// </summary>
        public double BaseLevel { get; set; }      // m, only when !BaseLevelAuto
        public bool BaseLevelAuto { get; set; }
        /// <summary>
        /// Zero unless the footing is rectangular and uncommitted; do not read 0 as a real size.
        /// </summary>
        public double Length { get; set; }         // m, only for an uncommitted rectangular footing
        public double Width { get; set; }          // m, only for an uncommitted rectangular footing
    }

    public sealed class FootingData
    {
        public int ShellIndex { get; set; }
        public string Name { get; set; }
        public int SectionIndex { get; set; }
        public FootingSectionData Section { get; set; }
        public IReadOnlyList<int> Joints { get; set; }
        public IReadOnlyList<double[]> JointXYZ { get; set; }
        /// <summary>
        /// Absent when the footing defines no offset.
        /// </summary>
        public double[] Offset { get; set; }            // offset from joints to top, when defined
        public IReadOnlyList<double[]> TopXYZ { get; set; }
        public IReadOnlyList<double[]> BottomXYZ { get; set; }
        public double[] Normal { get; set; }
        /// <summary>
        /// A 0 may mean the thickness is not resolved yet; do not take it as real geometry.
        /// </summary>
        public double Thickness { get; set; }
        public double TopElevation { get; set; }
        public double BottomElevation { get; set; }
        public bool IsHorizontal { get; set; }
        public IReadOnlyList<int> GroupIds { get; set; }
        public bool IsSelected { get; set; }
    }
}
