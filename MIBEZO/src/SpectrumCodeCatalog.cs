/*
 * Maps integer spectrum-code ids to display names and families, and supplies per-code input rows,
 * formula notes, starting values and site-coefficient tables for a response-spectrum panel. Count,
 * TypeAt and NameAt work in combo order, which is a lazily built, name-sorted copy of the entry
 * table. Every other query takes the id and looks it up in declaration order. Rows decide which
 * SpectrumInputs slot each labelled field occupies for a code, and Defaults, ApplyPreset and the
 * Fill methods write into those same slots, so all four must change together. ApplyPreset stores
 * the site and extra choices, then tries the table-driven Fill methods before its own fixed
 * per-site values.
 */
using System;
using System.Collections.Generic;

namespace MIBEZO
{
    /// <summary>
    /// Catalogue of response spectrum codes: display names, families,
    /// input rows, notes, starting values and normative site coefficients.
    /// </summary>
    internal static class SpectrumCodeCatalog
    {
        /// <summary>
        /// Ids 0 and 1 are the plain hazard spectra. Their family is None, so IsCode is false for
        /// them. TypeAt also falls back to User when given an out-of-range combo index.
        /// </summary>
        public const int User     = 0;
        public const int FromFile = 1;

        /// <summary>
        /// Ids of the catalogued codes. Every query and switch in this class keys on these values.
        /// They do not depend on where a code appears in the combo, because the combo follows name
        /// order.
        /// </summary>
        public const int Ubc97        = 2;
        public const int Asce710      = 3;
        public const int Asce716      = 4;
        public const int Eurocode8    = 5;
        public const int Sbc301       = 6;
        public const int Asce702      = 7;
        public const int Asce705      = 8;
        public const int Argentina    = 9;
        public const int As1170       = 10;
        public const int Chile2369    = 11;
        public const int Chile433     = 12;
        public const int Chinese2010  = 13;
        public const int Colombia     = 14;
        public const int CostaRica    = 15;
        public const int Dominican    = 16;
        public const int Ecuador11    = 17;
        public const int Ecuador2015  = 18;
        public const int Guatemala    = 19;
        public const int Is2016       = 20;
        public const int Is2002       = 21;
        public const int Ntc2008      = 22;
        public const int Italian3274  = 23;
        public const int Kbc2009      = 24;
        public const int Kbc2016      = 25;
        public const int MexicoCfe    = 26;
        public const int MexicoNtc    = 27;
        public const int Nbcc2005     = 28;
        public const int Nbcc2010     = 29;
        public const int Nbcc2015     = 30;
        public const int Nbcc95       = 31;
        public const int Nehrp97      = 32;
        public const int Nzs1170      = 33;
        public const int Nzs4203      = 34;
        public const int Peru         = 35;
        public const int Si413        = 36;
        public const int Sp14         = 37;
        public const int Tcvn         = 38;
        public const int Tsc2007      = 39;
        public const int Tsc2018      = 40;
        public const int Venezuela    = 41;

        /// <summary>
        /// One catalogue row: the id, the name shown in the combo, and the family. The family
        /// drives panel size and the shared ASCE starting values.
        /// </summary>
        sealed class Entry
        {
            public int Id;
            public string Name;
            public SpectrumFamily Fam;
        }

        /// <summary>
        /// Name-sorted copy of All. It is null until OrderedDefinitions first runs, then reused by
        /// every later combo query.
        /// </summary>
        static Entry[] _order;

        /// <summary>
        /// DefinitionFor scans this declaration order; display order comes from sorting by name.
        /// Several entries besides the ASCE editions are in the Asce family: SBC 301, Dominican
        /// Republic, Guatemala, both Korean KBC entries and NEHRP97. They therefore get the ASCE
        /// starting values in Defaults and the fixed Asce panel height. TCVN shares the Eurocode
        /// family with EUROCODE8.
        /// </summary>
        static readonly Entry[] All =
        {
            E(User,        "User",                          SpectrumFamily.None),
            E(FromFile,    "From File",                     SpectrumFamily.None),
            E(Ubc97,       "UBC 97",                        SpectrumFamily.Ubc),
            E(Asce710,     "ASCE7-10",                      SpectrumFamily.Asce),
            E(Asce716,     "ASCE7-16",                      SpectrumFamily.Asce),
            E(Eurocode8,   "EUROCODE8-2004",                SpectrumFamily.Eurocode),
            E(Sbc301,      "SBC 301",                       SpectrumFamily.Asce),
            E(Asce702,     "ASCE7-02",                      SpectrumFamily.Asce),
            E(Asce705,     "ASCE7-05",                      SpectrumFamily.Asce),
            E(Argentina,   "Argentina INPRES-CIRSOC 103",   SpectrumFamily.National),
            E(As1170,      "AS1170-2007",                   SpectrumFamily.National),
            E(Chile2369,   "Chile Norma NCh2369-2003",      SpectrumFamily.National),
            E(Chile433,    "Chile Norma NCh433-DS61",       SpectrumFamily.National),
            E(Chinese2010, "Chinese2010",                   SpectrumFamily.National),
            E(Colombia,    "Colombia NSR-10",               SpectrumFamily.National),
            E(CostaRica,   "Costa Rica Seismic Code 2010",  SpectrumFamily.National),
            E(Dominican,   "Dominican Republic R-001",      SpectrumFamily.Asce),
            E(Ecuador11,   "Ecuador NEC-11 Capítulo 2",     SpectrumFamily.National),
            E(Ecuador2015, "Ecuador Norma NEC-SE-DS 2015",  SpectrumFamily.National),
            E(Guatemala,   "Guatemala AGIES NSE 2-10",      SpectrumFamily.Asce),
            E(Is2016,      "IS 1893:2016",                  SpectrumFamily.National),
            E(Is2002,      "IS1893:2002",                   SpectrumFamily.National),
            E(Ntc2008,     "Italian NTC2008",               SpectrumFamily.National),
            E(Italian3274, "Italian3274",                   SpectrumFamily.National),
            E(Kbc2009,     "Korean KBC 2009",               SpectrumFamily.Asce),
            E(Kbc2016,     "Korean KBC 2016",               SpectrumFamily.Asce),
            E(MexicoCfe,   "Mexico CFE-93",                 SpectrumFamily.National),
            E(MexicoNtc,   "Mexico NTC-2004",               SpectrumFamily.National),
            E(Nbcc2005,    "NBCC2005",                      SpectrumFamily.National),
            E(Nbcc2010,    "NBCC2010",                      SpectrumFamily.National),
            E(Nbcc2015,    "NBCC2015",                      SpectrumFamily.National),
            E(Nbcc95,      "NBCC95",                        SpectrumFamily.National),
            E(Nehrp97,     "NEHRP97",                       SpectrumFamily.Asce),
            E(Nzs1170,     "NZS1170-2004",                  SpectrumFamily.National),
            E(Nzs4203,     "NZS4203",                       SpectrumFamily.National),
            E(Peru,        "Peru Norma E.030 2014",         SpectrumFamily.National),
            E(Si413,       "SI 413",                        SpectrumFamily.National),
            E(Sp14,        "SP 14.13330.2014",              SpectrumFamily.National),
            E(Tcvn,        "TCVN 9386:2012",                SpectrumFamily.Eurocode),
            E(Tsc2007,     "TSC-2007",                      SpectrumFamily.National),
            E(Tsc2018,     "TSC-2018",                      SpectrumFamily.National),
            E(Venezuela,   "Venezuela COVENIN 1756-2-2001", SpectrumFamily.National),
        };

        /// <summary>
        /// Linear scan by id over All. An unknown id yields null, which NameOf turns into "?" and
        /// Family turns into None.
        /// </summary>
        static Entry DefinitionFor(int type)
        {
            for (int i = 0; i < All.Length; i++)
                if (All[i].Id == type) return All[i];
            return null;
        }

        /// <summary>
        /// Sorts once with a case-insensitive ordinal comparison of names, then returns the cached
        /// array on later calls. Because "AR" sorts before "AS", combo index 0 is Argentina, not
        /// User. "From File" lands between the E and G names.
        /// </summary>
        static Entry[] OrderedDefinitions()
        {
            if (_order != null) return _order;
            var list = new List<Entry>(All);
            list.Sort((x, y) => string.Compare(x.Name, y.Name, StringComparison.OrdinalIgnoreCase));
            _order = list.ToArray();
            return _order;
        }

        // ---- combo plumbing -------------------------------------------------

        public static int Count { get { return OrderedDefinitions().Length; } }

        /// <summary>
        /// Maps a combo position to a code id through the sorted order. For example, TypeAt(0)
        /// gives Argentina (9). An index of -1 or Count gives User rather than throwing.
        /// </summary>
        public static int TypeAt(int comboIndex)
        {
            var o = OrderedDefinitions();
            if (comboIndex < 0 || comboIndex >= o.Length) return User;
            return o[comboIndex].Id;
        }

        /// <summary>
        /// Indexes the same way as TypeAt, but an out-of-range index gives an empty string instead
        /// of a name.
        /// </summary>
        public static string NameAt(int comboIndex)
        {
            var o = OrderedDefinitions();
            if (comboIndex < 0 || comboIndex >= o.Length) return string.Empty;
            return o[comboIndex].Name;
        }

        // ---- queries --------------------------------------------------------

        public static string NameOf(int type)
        { var d = DefinitionFor(type); return d == null ? "?" : d.Name; }

        /// <summary>
        /// Unknown ids report None. As a result, IsCode is false for them and PanelWidth gives them
        /// the narrower width.
        /// </summary>
        public static SpectrumFamily Family(int type)
        { var d = DefinitionFor(type); return d == null ? SpectrumFamily.None : d.Fam; }

        /// True for a catalogue code, false for the plain hazard spectra
        /// (User / From File) — which have no rows, coefficients or note.
        public static bool IsCode(int type)
        { return Family(type) != SpectrumFamily.None; }

        /// UBC 97 keeps the classic layout; national codes need a wider
        /// panel for their longer lead-ins.
        public static int PanelWidth(int type)
        { return Family(type) == SpectrumFamily.National ? 360 : 294; }

        /// <summary>
        /// UBC 97, the Eurocode family and the Asce family get fixed heights. UBC 97 is tested by
        /// id first because its family is Ubc, which neither family test catches. Every other code,
        /// including User and From File, gets a height computed below.
        /// </summary>
        public static int PanelHeight(int type)
        {
            if (type == Ubc97) return 110;
            if (Family(type) == SpectrumFamily.Eurocode) return 250;
            if (Family(type) == SpectrumFamily.Asce)    return 280;

            // The computed height grows with the number of rows the code shows, and a null row
            // array counts as two. The last term depends on whether Note returns an empty string.
            var rows = Rows(type);
            int n = rows == null ? 2 : rows.Length;
            int notes = string.IsNullOrEmpty(Note(type)) ? Chile433 : 70;
            return Si413 + n * MexicoCfe + notes;
        }

        // ---- catalogue ------------------------------------------------------

        public static string Note(int type)
        {
            // Each case holds a short formula reminder for the code. Codes that share formulas
            // share a case: both Ecuador editions, both Mexico codes, and NBCC 2005 with 2010.
            // User, From File, UBC 97 and the Asce and Eurocode families fall to the default and
            // get an empty string. PanelHeight tests for that empty string.
            switch (type)
            {
                case Argentina:
                    return "INPRES-CIRSOC 103-2018 Table 3.1. Na and Nv scale zones 4 and 3 only. "
                        + "T3 = 13, 8, 5, 3 s. fa = 1 at 5% damping.";
                case As1170:
                    return "AS 1170.4-2007 Table 6.4, modal branch. C(T)=kp·Z·Sp·Ch(T). "
                        + "Sp=1 is the elastic hazard spectrum.";
                case Chile2369:
                    return "Sa = I·A0·C. C = Cmax (T≤T*), else max(Cmin, Cmax·(T*/T)^n).";
                case Chile433:
                    return "NCh433 DS61 Table 6.3. α = (1+4.5(T/T0)^p) / (1+(T/T0)^3). "
                        + "R* = 1 is the elastic spectrum.";
                case Chinese2010:
                    return "GB 50011-2010 Tables 5.1.4-1 and 5.1.4-2. αmax is the frequent-earthquake "
                        + "value. ξ = 0.05 means 5%.";
                case Colombia:
                    return "NSR-10 A.2.6. Fa from Table A.2.4-3, Fv from A.2.4-4. Plateau "
                        + "2.5·Aa·Fa·I, then 1.2·Av·Fv·I/T.";
                case CostaRica:
                    return "Sa = aef·I·SR. SR rises from 1 to SRmax, holds, then (Tb/T)^r.";
                case Ecuador11: case Ecuador2015:
                    return "NEC-SE-DS 2015 Tables 3 to 5 for Fa, Fd, Fs. r=1, and r=1.5 for soil E. "
                        + "T0=0.10·Fs·Fd/Fa, Tc=0.55·Fs·Fd/Fa.";
                case Is2002:
                    return "Ah = (Z/2)·(I/R)·(Sa/g). 2002 curve rises 1+15T up to 0.10 s.";
                case Is2016:
                    return "Ah = (Z/2)·(I/R)·(Sa/g). 2016 curve starts on the 2.5 plateau.";
                case Ntc2008:
                    return "NTC 2008 elastic Se/g. S = Ss·ST, TB = TC/3, TC = Cc·Tc*, TD = 4·ag/g+1.6.";
                case Italian3274:
                    return "OPCM 3274 elastic spectrum, EC8 shape, fixed Italian soil corners.";
                case MexicoCfe: case MexicoNtc:
                    return "a = a0+(c−a0)·T/Ta, then c, then c·(Tb/T)^r.";
                case Nbcc2005: case Nbcc2010:
                    return "NBCC 2005/2010. S(0.2)=Fa·Sa(0.2), S(0.5)=min(Fv·Sa(0.5), Fa·Sa(0.2)), "
                        + "S(1)=Fv·Sa(1), S(2)=Fv·Sa(2), S(≥4)=Fv·Sa(2)/2.";
                case Nbcc2015:
                    return "NBCC 2015. S(T)=F(T)·Sa(T). For T≤0.2 s, the larger of F(0.2)·Sa(0.2) "
                        + "and F(0.5)·Sa(0.5). Above 5 s, S stays at S(5).";
                case Nbcc95:
                    return "NBCC 1995. Sa = F·max(Za, Zv·S), S=1.5 for T≤0.5 s and S=0.75/T after that. "
                        + "Za and Zv are zonal ratios.";
                case Nzs1170:
                    return "NZS 1170.5 commentary MRS equations for Ch(T). C(T)=Ch(T)·Z·R·N. "
                        + "Classes A and B share the rock curve.";
                case Nzs4203:
                    return "C = Ch·Z·R·Sp. Ch rises from Ch0 to Chmax, holds, then decays as 1/T.";
                case Peru:
                    return "E.030-2014. C=2.5 (T<Tp) and 2.5·Tp/T after. Sa = Z·U·C·S/R. "
                        + "R=1 keeps Z·U·C·S.";
                case Si413:
                    return "Elastic spectrum of EC8 shape. Enter Z, S, TB, TC, TD from SI 413.";
                case Sp14:
                    return "SP 14 / SNiP. β rises from 1 to β0, holds, then β0·(T2/T), not below βmin. "
                        + "Sa = (A/g)·K1·β.";
                case Tsc2007:
                    return "TSC 2007. S=1+1.5·T/TA, then 2.5, then 2.5·(TB/T)^0.8. Sa = A0·I·S.";
                case Tsc2018:
                    return "TBDY 2018. SDS = SS·FS, SD1 = S1·F1. Same four branches as the design "
                        + "spectrum, without the ASCE 2/3 factor.";
                case Venezuela:
                    return "COVENIN 1756-2001 eqs 7.1–7.3. S1: T*=0.4 β=2.4 p=1. S2: 0.7, 2.6, 1. "
                        + "S3: 1.0, 2.8, 1. S4: 1.3, 3.0, 0.8. R=1 is elastic. φ is Table 5.1.";
                default:
                    return string.Empty;
            }
        }

        public static RsParam[] Rows(int type)
        {
            switch (type)
            {
                // Argentina reuses Sds, Sd1 and Tl for T1, T2 and T3, and Ca and Cv for the scaled
                // coefficients. FillArgentina writes all five of these slots.
                case Argentina:
                    return new[]
                    {
                        RsParam.Site("Zone", "4  as=0.35", "3  as=0.25", "2  as=0.15", "1  as=0.08"),
                        RsParam.Extra("Site", "1  SA SB SC", "2  SD", "3  SE"),
                        RsParam.Num("Na", RsSlot.Fa), RsParam.Num("Nv", RsSlot.Fv),
                        RsParam.NumRo("Ca", RsSlot.Ca), RsParam.NumRo("Cv", RsSlot.Cv),
                        RsParam.NumRo("T1", RsSlot.Sds), RsParam.NumRo("T2", RsSlot.Sd1),
                        RsParam.NumRo("T3", RsSlot.Tl),
                    };
                case As1170:
                    return new[]
                    {
                        RsParam.Num("Z",  RsSlot.Ss), RsParam.Num("kp", RsSlot.S1),
                        RsParam.Num("Sp", RsSlot.Tl),
                        RsParam.Site("Site", "Ae", "Be", "Ce", "De", "Ee"),
                    };
                case Chile2369:
                    return new[]
                    {
                        RsParam.Num("A0", RsSlot.Ss),   RsParam.Num("I", RsSlot.S1),
                        RsParam.Num("Cmax", RsSlot.Fa), RsParam.Num("T*", RsSlot.Fv),
                        RsParam.Num("n", RsSlot.Sds),   RsParam.Num("Cmin", RsSlot.Sd1),
                        RsParam.Site("Soil", "I", "II", "III", "IV"),
                    };
                case Chile433:
                    return new[]
                    {
                        RsParam.Num("A0", RsSlot.Ss),     RsParam.NumRo("S", RsSlot.S1),
                        RsParam.NumRo("T0", RsSlot.Fa),   RsParam.NumRo("p", RsSlot.Fv),
                        RsParam.Num("I", RsSlot.Sds),     RsParam.Num("R*", RsSlot.Sd1),
                        RsParam.Site("Soil", "A", "B", "C", "D", "E"),
                    };
                // The intensity is entered in Tl. αmax and Tg land in Ss and S1, which FillChinese
                // derives from the intensity, group and site.
                case Chinese2010:
                    return new[]
                    {
                        RsParam.Num("Intensity", RsSlot.Tl),
                        RsParam.Extra("Group", "1", "2", "3"),
                        RsParam.Site("Site", "I0", "I1", "II", "III", "IV"),
                        RsParam.NumRo("αmax", RsSlot.Ss), RsParam.NumRo("Tg", RsSlot.S1),
                    };
                case Colombia:
                    return new[]
                    {
                        RsParam.Num("Aa", RsSlot.Ss), RsParam.Num("Av", RsSlot.S1),
                        RsParam.Num("I", RsSlot.Tl),
                        RsParam.Site("Profile", "A", "B", "C", "D", "E"),
                        RsParam.NumRo("Fa", RsSlot.Fa), RsParam.NumRo("Fv", RsSlot.Fv),
                    };
                case CostaRica:
                    return new[]
                    {
                        RsParam.Num("aef", RsSlot.Ss), RsParam.Num("I", RsSlot.S1),
                        RsParam.Num("SRmax", RsSlot.Fa), RsParam.Num("Ta", RsSlot.Fv),
                        RsParam.Num("Tb", RsSlot.Sds), RsParam.Num("r", RsSlot.Sd1),
                        RsParam.Site("Soil", "S1", "S2", "S3", "S4"),
                    };
                // The Region labels carry the same η values that FillEcuador stores in S1. The
                // soil list has five entries, and FillEcuador clamps the site index to match.
                case Ecuador11: case Ecuador2015:
                    return new[]
                    {
                        RsParam.Num("Z", RsSlot.Ss),
                        RsParam.Site("Soil", "A", "B", "C", "D", "E"),
                        RsParam.Extra("Region", "Costa 1.80", "Sierra 2.48", "Oriente 2.60"),
                        RsParam.NumRo("η", RsSlot.S1),
                        RsParam.NumRo("Fa", RsSlot.Fa), RsParam.NumRo("Fd", RsSlot.Fv),
                        RsParam.NumRo("Fs", RsSlot.Sds), RsParam.NumRo("r", RsSlot.Sd1),
                    };
                case Is2002: case Is2016:
                    return new[]
                    {
                        RsParam.Num("Z", RsSlot.Ss), RsParam.Num("I", RsSlot.S1),
                        RsParam.Num("R", RsSlot.Tl),
                        RsParam.Site("Soil", "I Rock", "II Medium", "III Soft"),
                    };
                case Ntc2008:
                    return new[]
                    {
                        RsParam.Num("ag/g", RsSlot.Ss), RsParam.Num("F0", RsSlot.S1),
                        RsParam.Num("Tc*", RsSlot.Tl),
                        RsParam.Site("Soil", "A", "B", "C", "D", "E"),
                        RsParam.Extra("ST", "1.0", "1.2", "1.4"),
                    };
                case Italian3274:
                    return new[]
                    {
                        RsParam.Num("ag/g", RsSlot.Ss),
                        RsParam.Site("Soil", "A", "B", "C", "D", "E"),
                    };
                case MexicoCfe: case MexicoNtc:
                    return new[]
                    {
                        RsParam.Num("a0", RsSlot.Ss),   RsParam.Num("c", RsSlot.S1),
                        RsParam.Num("Ta", RsSlot.Fa),   RsParam.Num("Tb", RsSlot.Fv),
                        RsParam.Num("r", RsSlot.Tl),
                    };
                // NBCC 2005 and 2010 have no site list. The four hazard values use Ss, S1, Sds and
                // Sd1, and Fa and Fv are entered directly.
                case Nbcc2005: case Nbcc2010:
                    return new[]
                    {
                        RsParam.Num("Sa(0.2)", RsSlot.Ss), RsParam.Num("Sa(0.5)", RsSlot.S1),
                        RsParam.Num("Sa(1.0)", RsSlot.Sds), RsParam.Num("Sa(2.0)", RsSlot.Sd1),
                        RsParam.Num("Fa", RsSlot.Fa), RsParam.Num("Fv", RsSlot.Fv),
                    };
                // NBCC 2015 needs ten numeric rows. Beyond the usual slots it puts Sa(5.0) in Tl,
                // and F(1.0), F(2.0) and F(5.0) in Ca, Cv and SiteNum.
                case Nbcc2015:
                    return new[]
                    {
                        RsParam.Num("Sa(0.2)", RsSlot.Ss), RsParam.Num("Sa(0.5)", RsSlot.S1),
                        RsParam.Num("Sa(1.0)", RsSlot.Sds), RsParam.Num("Sa(2.0)", RsSlot.Sd1),
                        RsParam.Num("Sa(5.0)", RsSlot.Tl),
                        RsParam.Num("F(0.2)", RsSlot.Fa), RsParam.Num("F(0.5)", RsSlot.Fv),
                        RsParam.Num("F(1.0)", RsSlot.Ca), RsParam.Num("F(2.0)", RsSlot.Cv),
                        RsParam.Num("F(5.0)", RsSlot.SiteNum),
                    };
                case Nbcc95:
                    return new[]
                    {
                        RsParam.Num("Za", RsSlot.Ss), RsParam.Num("Zv", RsSlot.S1),
                        RsParam.Num("F", RsSlot.Fa),
                    };
                case Nzs1170:
                    return new[]
                    {
                        RsParam.Num("Z", RsSlot.Ss), RsParam.Num("R", RsSlot.S1),
                        RsParam.Num("N(T,D)", RsSlot.Tl),
                        RsParam.Site("Site", "A/B", "C", "D", "E"),
                    };
                case Nzs4203:
                    return new[]
                    {
                        RsParam.Num("Z", RsSlot.Ss),  RsParam.Num("R", RsSlot.S1),
                        RsParam.Num("Sp", RsSlot.Tl), RsParam.Num("Ch0", RsSlot.Fa),
                        RsParam.Num("Chmax", RsSlot.Fv), RsParam.Num("T1", RsSlot.Sds),
                        RsParam.Num("T2", RsSlot.Sd1),
                        RsParam.Site("Soil", "Rock", "Intermediate", "Flexible"),
                    };
                case Peru:
                    return new[]
                    {
                        RsParam.Num("Z", RsSlot.Ss), RsParam.Num("U", RsSlot.S1),
                        RsParam.Num("S", RsSlot.Fa), RsParam.Num("Tp", RsSlot.Fv),
                        RsParam.Num("R", RsSlot.Tl),
                        RsParam.Site("Soil", "S0", "S1", "S2", "S3"),
                    };
                case Si413:
                    return new[]
                    {
                        RsParam.Num("Z", RsSlot.Ss), RsParam.Num("S", RsSlot.S1),
                        RsParam.Num("TB", RsSlot.Fa), RsParam.Num("TC", RsSlot.Fv),
                        RsParam.Num("TD", RsSlot.Tl),
                        RsParam.Site("Soil", "Rock", "Stiff", "Soft"),
                    };
                case Sp14:
                    return new[]
                    {
                        RsParam.Num("A/g", RsSlot.Ss), RsParam.Num("K1", RsSlot.S1),
                        RsParam.Num("β0", RsSlot.Fa), RsParam.Num("T1", RsSlot.Fv),
                        RsParam.Num("T2", RsSlot.Sds), RsParam.Num("βmin", RsSlot.Sd1),
                        RsParam.Site("Soil", "I", "II", "III"),
                    };
                case Tsc2007:
                    return new[]
                    {
                        RsParam.Num("A0", RsSlot.Ss), RsParam.Num("I", RsSlot.S1),
                        RsParam.Num("TA", RsSlot.Fa), RsParam.Num("TB", RsSlot.Fv),
                        RsParam.Site("Soil", "Z1", "Z2", "Z3", "Z4"),
                    };
                case Tsc2018:
                    return new[]
                    {
                        RsParam.Num("SS", RsSlot.Ss), RsParam.Num("S1", RsSlot.S1),
                        RsParam.Num("FS", RsSlot.Fa), RsParam.Num("F1", RsSlot.Fv),
                        RsParam.Num("TL", RsSlot.Tl),
                    };
                // β goes in Sds, T* in Ca, p in Cv and T+ in Sd1, all filled by FillVenezuela from
                // the Form choice. φ is entered in Fa, and R is entered in Fv, where FillVenezuela
                // reads it.
                case Venezuela:
                    return new[]
                    {
                        RsParam.Num("Ao", RsSlot.Ss), RsParam.Num("α", RsSlot.S1),
                        RsParam.Num("φ", RsSlot.Fa),  RsParam.Num("R", RsSlot.Fv),
                        RsParam.Site("Form", "S1", "S2", "S3", "S4"),
                        RsParam.NumRo("β", RsSlot.Sds), RsParam.NumRo("T*", RsSlot.Ca),
                        RsParam.NumRo("p", RsSlot.Cv), RsParam.NumRo("T+", RsSlot.Sd1),
                    };
                default:
                    return new RsParam[0];
            }
        }

        /// Starting values for each code. Switching to a code resets the
        /// fields to these; the user then overrides them.
        public static SpectrumInputs Defaults(int type)
        {
            // Every code starts at 5% damping with the first site and extra option. Codes with no
            // case in the switch keep only these values plus, for the Asce family, the ASCE values
            // set next. None of the Asce-family codes has a case of its own.
            var e = new SpectrumInputs
            {
                Damping = 0.05,
                SiteIndex = 0, ExtraIndex = 0,
            };
            // ASCE-family codes start from the ASCE values of the seismic load defaults
            // (SeismicAutoCatalog.ApplyDefaults): Ss 2.29, S1 0.869, site A (Fa = Fv = 0.8), TL 8 s.
            if (Family(type) == SpectrumFamily.Asce) { e.Ss = 2.29; e.S1 = 0.869; e.Fa = 0.8; e.Fv = 0.8; e.Tl = 8.0; }
            // Where a code also has a Fill method or an ApplyPreset table, the values here agree,
            // up to rounding, with what that table gives for the default SiteIndex and ExtraIndex.
            // For example, Argentina's Sd1 0.661622 is 0.612/(2.5·0.37). Defaults does not call
            // those methods itself.
            switch (type)
            {
                case Argentina:
                    e.Fa = 1.0; e.Fv = 1.2; e.SiteIndex = 0;  e.ExtraIndex = 0;
                    e.Ca = 0.37; e.Cv = 0.612;
                    e.Sds = 0.132324; e.Sd1 = 0.661622; e.Tl = 13.0;
                    break;
                case As1170:
                    e.Ss = 0.08; e.S1 = 1; e.Tl = 1; e.SiteIndex = 1;
                    break;
                case Chile2369:
                    e.Ss = 0.30; e.S1 = 1; e.Fa = 2.75; e.Fv = 0.30;
                    e.Sds = 1.00; e.Sd1 = 0.25; e.SiteIndex = 1;
                    break;
                case Chile433:
                    e.Ss = 0.30; e.S1 = 1.00; e.Fa = 0.30; e.Fv = 1.50;
                    e.Sds = 1.00; e.Sd1 = 1.00; e.SiteIndex = 1;
                    break;
                case Chinese2010:
                    e.Tl = 8.0; e.Ss = 0.16; e.S1 = 0.35; e.SiteIndex = 2; e.ExtraIndex = 0;
                    break;
                case Colombia:
                    e.Ss = 0.25; e.S1 = 0.20; e.Tl = 1.0; e.SiteIndex = 3;
                    e.Fa = 1.30; e.Fv = 2.00;
                    break;
                case CostaRica:
                    e.Ss = 0.36; e.S1 = 1; e.Fa = 2.5; e.Fv = 0.1; e.Sds = 0.55; e.Sd1 = 1;
                    e.SiteIndex = 1;
                    break;
                // These are the Z 0.40, soil C, Sierra values: η 2.48, Fa 1.2, Fd 1.11 in Fv, Fs
                // 1.11 in Sds, and r 1.0 in Sd1.
                case Ecuador11: case Ecuador2015: // Sierra
                    e.Ss = 0.40; e.S1 = 2.48; e.Fa = 1.2; e.Fv = 1.11;
                    e.Sds = 1.11; e.Sd1 = 1.0; e.SiteIndex = 2; e.ExtraIndex = 1;
                    break;
                case Is2002: case Is2016:
                    e.Ss = 0.36; e.S1 = 1; e.Tl = 1; e.SiteIndex = 1;
                    break;
                case Ntc2008:
                    e.Ss = 0.25; e.S1 = 2.4; e.Tl = 0.4; e.ExtraIndex = 0;
                    break;
                case Italian3274:
                    e.Ss = 0.25;
                    break;
                case MexicoCfe:
                    e.Ss = 0.04; e.S1 = 0.16; e.Fa = 0.20; e.Fv = 0.60; e.Tl = 0.5;
                    break;
                case MexicoNtc:
                    e.Ss = 0.08; e.S1 = 0.32; e.Fa = 0.20; e.Fv = 1.35; e.Tl = 1;
                    break;
                case Nbcc2005: case Nbcc2010:
                    e.Ss = 0.50; e.S1 = 0.30; e.Sds = 0.20; e.Sd1 = 0.10;
                    e.Fa = 1.0; e.Fv = 1.0;
                    break;
                // For this code Tl holds Sa(5.0), so 0.05 is a spectral value rather than a
                // period.
                case Nbcc2015:
                    e.Ss = 0.50; e.S1 = 0.30; e.Sds = 0.20; e.Sd1 = 0.10; e.Tl = 0.05;
                    e.Fa = 1.0; e.Fv = 1.0; e.Ca = 1.0; e.Cv = 1.0; e.SiteNum = 1.0;
                    break;
                case Nbcc95:
                    e.Ss = 0.20; e.S1 = 0.20; e.Fa = 1.0;
                    break;
                case Nzs1170:
                    e.Ss = 0.30; e.S1 = 1; e.Tl = 1; e.SiteIndex = 0;
                    break;
                case Nzs4203:
                    e.Ss = 0.80; e.S1 = 1; e.Tl = 1; e.Fa = 1; e.Fv = 2.5;
                    e.Sds = 0.25; e.Sd1 = 0.60; e.SiteIndex = 1;
                    break;
                case Peru:
                    e.Ss = 0.45; e.S1 = 1; e.Fa = 1.05; e.Fv = 0.6;
                    e.Tl = 1; e.SiteIndex = 2;
                    break;
                case Si413:
                    e.Ss = 0.15; e.S1 = 1; e.Fa = 0.15; e.Fv = 0.4; e.Tl = 2;
                    break;
                case Sp14:
                    e.Ss = 0.10; e.S1 = 1; e.Fa = 2.5; e.Fv = 0.1;
                    e.Sds = 0.4; e.Sd1 = 0.8;
                    break;
                case Tsc2007:
                    e.Ss = 0.40; e.S1 = 1; e.Fa = 0.15; e.Fv = 0.4; e.SiteIndex = 1;
                    break;
                case Tsc2018:
                    e.Ss = 1.0; e.S1 = 0.4; e.Fa = 1.0; e.Fv = 1.0; e.Tl = 6;
                    break;
                // These match formation S2 with R 1: β 2.6 in Sds, T* 0.7 in Ca, p 1.0 in Cv, and
                // T+ 0.175 in Sd1.
                case Venezuela:
                    e.Ss = 0.3; e.S1 = 1; e.Fa = 1; e.Fv = 1; e.SiteIndex = 1; e.Sds = 2.6;
                    e.Ca = 0.7; e.Cv = 1.0; e.Sd1 = 0.175;
                    break;
            }
            return e;
        }

        /// Fill the coefficients covered by a normative coefficient table
        /// for the chosen site and region.
        public static void ApplyPreset(int type, int siteIndex, int extraIndex, ref SpectrumInputs io)
        {
            // Negative indices are raised to 0 before being stored, so they select the first
            // option. Indices above the last option are left as they are; the Fill methods clamp
            // them and the switch below maps them to its last case.
            if (siteIndex < 0) siteIndex = 0;
            if (extraIndex < 0) extraIndex = 0;
            io.SiteIndex = siteIndex; io.ExtraIndex = extraIndex;
            // Codes with a table-driven Fill method, plus AS1170, stop here. The switch only
            // serves codes whose coefficients are fixed per site. Any other code gets just the
            // stored indices.
            if (FillCodeCoefficients(type, ref io)) return;

            switch (type)
            {
                case Chile2369:
                    io.Fa = 2.75; io.Sds = 1.00; io.Sd1 = 0.25;
                    io.Fv = siteIndex <= 0 ? 0.20 : (siteIndex == 1 ? 0.30 : (siteIndex == 2 ? 0.45 : 0.75));
                    break;
                case CostaRica:
                    io.Fa = 2.5; io.Fv = 0.1; io.Sd1 = 1.0;
                    // SRmax, Ta and r are fixed. Tb in Sds rises with the soil class from 0.40 to
                    // 1.0.
                    io.Sds = siteIndex <= 0 ? 0.40 : (siteIndex == 1 ? 0.55 : (siteIndex == 2 ? 0.75 : 1.0));
                    break;
                case Nzs4203:
                    // Ch0 in Fa is 1.00 for every soil. Chmax, T1 and T2 grow from rock to
                    // flexible, and index 2 or above takes the flexible values.
                    if (siteIndex <= 0) { io.Fa = 1.00; io.Fv = 2.00; io.Sds = 0.20; io.Sd1 = 0.45; }
                    else if (siteIndex == 1) { io.Fa = 1.00; io.Fv = 2.50; io.Sds = 0.25; io.Sd1 = 0.60; }
                    else { io.Fa = 1.00; io.Fv = 2.50; io.Sds = 0.40; io.Sd1 = 1.00; }
                    break;
                case Peru:
                    // S in Fa and Tp in Fv grow together from S0 to S3. Index 3 or above takes the
                    // S3 pair.
                    if (siteIndex <= 0) { io.Fa = 0.80; io.Fv = 0.30; }
                    else if (siteIndex == 1) { io.Fa = 1.00; io.Fv = 0.40; }
                    else if (siteIndex == 2) { io.Fa = 1.05; io.Fv = 0.60; }
                    else { io.Fa = 1.10; io.Fv = 1.00; }
                    break;
                case Si413:
                    // This preset also overwrites S in the S1 slot and TD in Tl. TD is 2.0 for
                    // every soil.
                    if (siteIndex <= 0) { io.S1 = 1.0; io.Fa = 0.15; io.Fv = 0.40; io.Tl = 2.0; }
                    else if (siteIndex == 1) { io.S1 = 1.2; io.Fa = 0.15; io.Fv = 0.50; io.Tl = 2.0; }
                    else { io.S1 = 1.35; io.Fa = 0.20; io.Fv = 0.80; io.Tl = 2.0; }
                    break;
                case Sp14:
                    // β0 in Fa and βmin in Sd1 are fixed. T2 in Sds rises 0.4, 0.6, 0.8 with the
                    // soil, and soil III also raises T1 in Fv to 0.15.
                    io.Fa = 2.5; io.Fv = 0.1; io.Sd1 = 0.8;
                    if (siteIndex <= 0) io.Sds = 0.4;
                    else if (siteIndex == 1) io.Sds = 0.6;
                    else { io.Fv = 0.15; io.Sds = 0.8; }
                    break;
                case Tsc2007:
                    // TA in Fa and TB in Fv grow from Z1 to Z4. Any index of 3 or more takes the
                    // Z4 pair.
                    if (siteIndex <= 0) { io.Fa = 0.10; io.Fv = 0.30; }
                    else if (siteIndex == 1) { io.Fa = 0.15; io.Fv = 0.40; }
                    else if (siteIndex == 2) { io.Fa = 0.15; io.Fv = 0.60; }
                    else { io.Fa = 0.20; io.Fv = 0.90; }
                    break;
            }
        }

        /// <summary>
        /// Returns true when the code's coefficients come from a table method, which tells
        /// ApplyPreset to skip its fixed per-site switch. AS1170 returns true without changing io.
        /// The Fill methods read current inputs, such as Ss for Colombia and Ecuador, so calling
        /// this again after those inputs change recomputes the derived slots.
        /// </summary>
        public static bool FillCodeCoefficients(int type, ref SpectrumInputs io)
        {
            switch (type)
            {
                case Argentina: FillArgentina(ref io); return true;
                case As1170: return true;
                case Chile433: FillChile433(ref io); return true;
                case Chinese2010: FillChinese(ref io); return true;
                case Colombia: FillColombia(ref io); return true;
                case Ecuador11: case Ecuador2015: FillEcuador(ref io); return true;
                case Venezuela: FillVenezuela(ref io); return true;
            }
            return false;
        }

        /// <summary>
        /// Clamps into 0..last, so an out-of-range site or extra index picks the nearest table
        /// entry instead of throwing.
        /// </summary>
        static int ClampIndex(int i, int last) { return i < 0 ? 0 : (i > last ? last : i); }

        /// <summary>
        /// Piecewise-linear lookup on an ascending grid xs with matching ys. An x outside the grid
        /// takes the end value, with no extrapolation. Example, Colombia profile D at Aa 0.25: the
        /// segment runs from 0.20→1.4 to 0.30→1.2, t = 0.5, result 1.3.
        /// </summary>
        static double InterpAt(double x, double[] xs, double[] ys)
        {
            if (x <= xs[0]) return ys[0];
            int last = xs.Length - 1;
            if (x >= xs[last]) return ys[last];
            for (int i = 1; i <= last; i++)
            {
                if (x <= xs[i])
                {
                    double d = xs[i] - xs[i - 1];
                    // A zero-width segment from a repeated grid value returns the right-hand value
                    // instead of dividing by zero.
                    if (d < 1e-12) return ys[i];
                    double t = (x - xs[i - 1]) / d;
                    return ys[i - 1] + t * (ys[i] - ys[i - 1]);
                }
            }
            // Reached for a NaN x or a grid that is not ascending. On an ascending grid, any x
            // below the last point is caught by a segment.
            return ys[last];
        }

        /// <summary>
        /// SiteIndex, clamped to four entries, selects the table row and T3; ExtraIndex, clamped to
        /// three, selects the column. Tracing the defaults through row 0, column 0: Ca = 0.37·1.0 =
        /// 0.37, Cv = 0.51·1.2 = 0.612, Sd1 = 0.612/(2.5·0.37) ≈ 0.6616, Sds = 0.2·Sd1 ≈ 0.1323,
        /// and Tl = 13.
        /// </summary>
        static void FillArgentina(ref SpectrumInputs io)
        {
            int site = ClampIndex(io.SiteIndex, 3);
            int zone = ClampIndex(io.ExtraIndex, 2);
            double[] t3 = { 13.0, 8.0, 5.0, 3.0 };
            double[,] na = { { 0.37, 0.40, 0.36 }, { 0.29, 0.32, 0.35 },
                             { 0.18, 0.22, 0.30 }, { 0.09, 0.12, 0.19 } };
            double[,] nv = { { 0.51, 0.59, 0.90 }, { 0.39, 0.47, 0.74 },
                             { 0.25, 0.32, 0.50 }, { 0.13, 0.18, 0.26 } };
            // A zero or negative Na or Nv is replaced by 1.0 or 1.2 and written back, so the
            // scaled rows cannot collapse to zero.
            double fa = io.Fa > 1e-8 ? io.Fa : 1.0;
            double fv = io.Fv > 1e-8 ? io.Fv : 1.2;
            io.Fa = fa; io.Fv = fv;
            double ca = na[site, zone]; double cv = nv[site, zone];
            // Na and Nv scale only the first two rows, matching the note's "zones 4 and 3 only".
            // The other rows use the table values as they stand.
            if (site <= 1) { ca *= fa; cv *= fv; }
            // The floor keeps the Sd1 division finite.
            if (ca < 1e-8) ca = 1e-8;
            io.Ca = ca; io.Cv = cv;
            io.Sd1 = cv / (2.5 * ca); io.Sds = 0.2 * io.Sd1; io.Tl = t3[site];
        }

        /// <summary>
        /// Soil A to E sets S in S1, T0 in Fa and p in Fv, the slots the NumRo rows show. Soil B
        /// gives S 1.0, T0 0.30 and p 1.5.
        /// </summary>
        static void FillChile433(ref SpectrumInputs io)
        {
            int site = ClampIndex(io.SiteIndex, 4);
            double[] s = { 0.9, 1.0, 1.05, 1.2, 1.3 };
            double[] t0 = { 0.15, 0.30, 0.40, 0.75, 1.20 };
            double[] p = { 2.0, 1.5, 1.6, 1.0, 1.0 };
            io.S1 = s[site]; io.Fa = t0[site]; io.Fv = p[site];
        }

        /// <summary>
        /// Tl holds the intensity. Values below 5.5 are reset to 8 and written back before αmax is
        /// chosen.
        /// </summary>
        static void FillChinese(ref SpectrumInputs io)
        {
            double tg = io.Tl;
            if (tg < 5.5) tg = 8.0;
            io.Tl = tg;
            double amax;
            // αmax steps at the half-points between intensity levels: below 6.5 gives 0.04,
            // intensity 8 gives 0.16, and 8.75 or more gives 0.32.
            if (tg < 6.5) amax = 0.04; else if (tg < 7.25) amax = 0.08;
            else if (tg < 7.75) amax = 0.12; else if (tg < 8.25) amax = 0.16;
            else if (tg < 8.75) amax = 0.24; else amax = 0.32;
            int group = ClampIndex(io.ExtraIndex, 2);
            int site = ClampIndex(io.SiteIndex, 4);
            // Tg is chosen by group (row) and site (column). Group 1 with site II, indices 0 and
            // 2, gives 0.35, the default S1.
            double[,] groups = { { 0.20, 0.25, 0.35, 0.45, 0.65 },
                                 { 0.25, 0.30, 0.40, 0.55, 0.75 },
                                 { 0.30, 0.35, 0.45, 0.65, 0.90 } };
            io.Ss = amax; io.S1 = groups[group, site];
        }

        /// <summary>
        /// The profile, clamped to A to E, picks the table row. Fa is interpolated on Aa in Ss, and
        /// Fv on Av in S1, over the grid 0.10 to 0.50. Inputs past either end take the end column,
        /// so Aa 0.60 on profile E still gives Fa 0.9.
        /// </summary>
        static void FillColombia(ref SpectrumInputs io)
        {
            int profile = ClampIndex(io.SiteIndex, 4);
            double[] aa = { 0.10, 0.20, 0.30, 0.40, 0.50 };
            double[][] fa = {
                new[] { 0.8, 0.8, 0.8, 0.8, 0.8 },
                new[] { 1.0, 1.0, 1.0, 1.0, 1.0 },
                new[] { 1.2, 1.2, 1.1, 1.0, 1.0 },
                new[] { 1.6, 1.4, 1.2, 1.1, 1.0 },
                new[] { 2.5, 1.7, 1.2, 0.9, 0.9 }
            };
            double[][] fv = {
                new[] { 0.8, 0.8, 0.8, 0.8, 0.8 },
                new[] { 1.0, 1.0, 1.0, 1.0, 1.0 },
                new[] { 1.7, 1.6, 1.5, 1.4, 1.3 },
                new[] { 2.4, 2.0, 1.8, 1.6, 1.5 },
                new[] { 3.5, 3.2, 2.8, 2.4, 2.4 }
            };
            io.Fa = InterpAt(io.Ss, aa, fa[profile]);
            io.Fv = InterpAt(io.S1, aa, fv[profile]);
        }

        /// <summary>
        /// The region fixes η in S1. Fa, Fd in Fv and Fs in Sds are all interpolated on Z in Ss
        /// over the grid 0.15 to 0.50, using the soil's row. Example: Z 0.40 on soil C gives Fa
        /// 1.20, Fd 1.11 and Fs 1.11.
        /// </summary>
        static void FillEcuador(ref SpectrumInputs io)
        {
            int site = ClampIndex(io.SiteIndex, 4);
            int region = ClampIndex(io.ExtraIndex, 2);
            double[] eta = { 1.80, 2.48, 2.60 };
            io.S1 = eta[region];
            double[] z = { 0.15, 0.25, 0.30, 0.35, 0.40, 0.50 };
            double[][] fa = {
                new[] { 0.90, 0.90, 0.90, 0.90, 0.90, 0.90 },
                new[] { 1.00, 1.00, 1.00, 1.00, 1.00, 1.00 },
                new[] { 1.40, 1.30, 1.25, 1.23, 1.20, 1.18 },
                new[] { 1.60, 1.40, 1.30, 1.25, 1.20, 1.12 },
                new[] { 1.80, 1.40, 1.25, 1.10, 1.00, 0.85 }
            };
            double[][] fd = {
                new[] { 0.90, 0.90, 0.90, 0.90, 0.90, 0.90 },
                new[] { 1.00, 1.00, 1.00, 1.00, 1.00, 1.00 },
                new[] { 1.36, 1.28, 1.19, 1.15, 1.11, 1.06 },
                new[] { 1.62, 1.45, 1.36, 1.28, 1.19, 1.11 },
                new[] { 2.10, 1.75, 1.70, 1.65, 1.60, 1.50 }
            };
            double[][] fs = {
                new[] { 0.75, 0.75, 0.75, 0.75, 0.75, 0.75 },
                new[] { 0.75, 0.75, 0.75, 0.75, 0.75, 0.75 },
                new[] { 0.85, 0.94, 1.02, 1.06, 1.11, 1.23 },
                new[] { 1.02, 1.06, 1.11, 1.19, 1.28, 1.40 },
                new[] { 1.50, 1.60, 1.70, 1.80, 1.90, 2.00 }
            };
            io.Fa = InterpAt(io.Ss, z, fa[site]);
            io.Fv = InterpAt(io.Ss, z, fd[site]);
            io.Sds = InterpAt(io.Ss, z, fs[site]);
            // r in Sd1 is 1.5 only for the last soil row, E, and 1.0 otherwise.
            io.Sd1 = site >= 4 ? 1.5 : 1.0;
        }

        /// <summary>
        /// The formation is clamped to S1 to S4. Sds gets β (2.4 to 3.0), Ca gets T* (0.40 to 1.30)
        /// and Cv gets p.
        /// </summary>
        static void FillVenezuela(ref SpectrumInputs io)
        {
            int formation = ClampIndex(io.SiteIndex, 3);
            double[] ao = { 0.40, 0.70, 1.00, 1.30 };
            double[] phi = { 2.4, 2.6, 2.8, 3.0 };
            double[] p = { 1.0, 1.0, 1.0, 0.8 };
            // R is read from Fv. A zero or negative value is replaced by 1 and written back.
            double r = io.Fv > 1e-8 ? io.Fv : 1.0;
            io.Fv = r;
            double beta = ao[formation];
            // T+ is 0.4 for R of 5 or more and 0.1·(R−1) otherwise, never below a quarter of T*.
            // Example, S2 with R 1: 0.1·0 = 0, raised to 0.25·0.70 = 0.175.
            double t = r >= 5.0 ? 0.4 : 0.1 * (r - 1.0);
            double tmin = 0.25 * beta;
            if (t < tmin) t = tmin;
            io.Sds = phi[formation]; io.Ca = beta; io.Cv = p[formation]; io.Sd1 = t;
        }

        /// <summary>
        /// Builds one catalogue row, so each entry in the All initializer fits on a single line.
        /// </summary>
        static Entry E(int id, string name, SpectrumFamily fam)
        { return new Entry { Id = id, Name = name, Fam = fam }; }
    }
}
