/*
 * Plain data containers that together describe one beam's design calculation memo. A document
 * object holds header text, code-reference blocks, the design load mode and its combinations, and
 * lists of per-span and per-support result records. None of the classes has behaviour or
 * validation, so any agreement between fields, such as a pass flag and the values it sums up,
 * depends on whoever fills them. Units are carried only by name suffixes such as Mm, MPa, KN and
 * KNm.
 */
using System;
using System.Collections.Generic;

namespace MIBEZO
{
    public sealed class BeamDesignCalcMemoSpan
    {
        public int Span;
        public string SectionType;
        public string SectionLabel;
        public double WidthMm, HeightMm, BfMm, TfMm, TwMm;
        public double CoverTopMm, CoverBotMm;
        public double FcMPa, FyLongMPa, FyShearMPa;
        public string ConcreteName;
        public string RebarLongName;

        public double MuPosKNm, MuNegKNm;
        public double AsReqTop, AsProvTop, AsReqBot, AsProvBot;
        public double VuKN, TuKNm;
        public double AstReq, AlTorsion, BentUpVbKN, BentUpAvMm2, BentUpAlphaDeg;
        /// <summary>
        /// These bools default to false, so an unset record reads as failing and unsupported.
        /// </summary>
        public bool AsTopOk, AsBotOk, ShearOk, SectionSupported;

        public double SpanMm, DeltaMm, DeltaLongTermMm, DeltaLimitMm, DeltaLongTermLimitMm;
        /// <summary>
        /// Deflection, crack and seismic results each carry their own Computed flag beside the Ok
        /// flag, and the class does not link the two.
        /// </summary>
        public bool DeflectionOk, DeflectionLongTermOk, DeflectionComputed;
        public double CrackWmm;
        public bool CrackIsSpacing;
        public double CrackSpacingMm, CrackSpacingLimitMm;
        public bool CrackOk, CrackComputed;
        public double SeismicMaxStirrupMm;
        public bool SeismicOk, SeismicComputed;
        public double LdMm, SpliceMm;
        public double LdCbKtrOverDb;
        public double LdPsiT, LdPsiS, LdKtrMm;

        public string GovMuPosCombo, GovMuNegCombo, GovVuCombo, GovTuCombo;
        /// <summary>
        /// These are plain ints with no check that they point into the document's Supports list.
        /// </summary>
        public int LeftSupportIndex, RightSupportIndex;
        public string BarsTopText, BarsBotText, StirrupsText;
    }

    public sealed class BeamDesignCalcMemoSupport
    {
        public int Support;
        public string Role;
        public double WidthMm;
        public double MuPosKNm, MuNegKNm;
        public double AsReqTop, AsProvTop, AsReqBot, AsProvBot;
        public bool AsTopOk, AsBotOk;
        public double VuLeftKN, VuRightKN;
        public double AstReqLeft, AstReqRight;
        public bool ShearLeftOk, ShearRightOk;
        public double TuLeftKNm, TuRightKNm, AlLeft, AlRight;
        public double StirrupSpacingLeftCm, StirrupSpacingRightCm;
        public string GovMuPosCombo, GovMuNegCombo;
        public string GovVuLeftCombo, GovVuRightCombo;
        public string GovTuLeftCombo, GovTuRightCombo;
        public string Explanation;
        public string BarsTopText, BarsBotText, StirrupsLeftText, StirrupsRightText;
    }

    public sealed class BeamDesignCalcMemoLoadCombo
    {
        public string Name;
        public string Formula;
        public bool ActiveInUiDesign;
    }

    public sealed class BeamDesignCalcMemoDocument
    {
        public string BeamTitle;
        public string EngineName;
        public string EngineNote;
        public string CodeReferenceId;
        public string CodeReferenceBlock;
        public string CodeMappingBlock;
        /// <summary>
        /// NotChecked and MethodologyNotes start as null, unlike the three lists here, which start
        /// empty on a new instance.
        /// </summary>
        public string[] NotChecked;
        /// <summary>
        /// Stored on its own and not derived from the Spans list.
        /// </summary>
        public int FailedSpanCount;
        public List<BeamDesignCalcMemoSpan> Spans = new List<BeamDesignCalcMemoSpan>();
        public List<BeamDesignCalcMemoSupport> Supports = new List<BeamDesignCalcMemoSupport>();

        public string DesignLoadMode;
        public string DesignLoadName;
        public string DesignLoadFormula;
        public List<BeamDesignCalcMemoLoadCombo> DesignLoadCombinations = new List<BeamDesignCalcMemoLoadCombo>();
        public string GoverningScanNote;
        public string[] MethodologyNotes;
    }
}
