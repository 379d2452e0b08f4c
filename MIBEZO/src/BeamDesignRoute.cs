/*
 * Decides, per beam check, whether results come from a building-code kernel or from the live beam
 * engine, and renders that choice as short per-language text. Flexure, Shear and Torsion pick ACI
 * 318-14 or SP 63 only when the active code is one of those and AmsLiveBeamRc.IsFlexureSupported
 * accepts the section type; otherwise they fall back to the live engine. Serviceability routes on
 * the code alone. CompactLine reads the active code from Globals.codeNo and joins the four labels,
 * reusing the serviceability label for both deflection and crack.
 */
using System;

namespace MIBEZO
{
    /// <summary>
    /// Shared beam-engine route policy. Flexure, shear, and torsion use the
    /// selected building-code kernel only when the rebar section is supported.
    /// Serviceability follows the selected code (ACI or SP 63), else the live
    /// beam routine. The source is carried with the result.
    /// </summary>
    public struct BeamCheckRoute
    {
        /// <summary>
        /// Source selects the formula kind; EngineId names the code kernel or holds LiveEngineId,
        /// and SourceWord reads its prefix.
        /// </summary>
        public BeamFormulaSource Source;
        public string EngineId;
        public bool IsLive { get { return Source == BeamFormulaSource.LiveEngine; } }
    }

    public static class BeamDesignRoute
    {
        public const string LiveEngineId = "AMS-Live";

        public static bool IsUsualSection(string sectionType)
        {
            // Null counts as empty, and the ordinal comparison accepts only the exact codes R, T
            // and L.
            string section = sectionType ?? "";
            return section == "R" || section == "T" || section == "L";
        }

        public static bool IsSupportedSection(string sectionType)
        {
            return AmsLiveBeamRc.IsFlexureSupported(sectionType);
        }

        public static BeamCheckRoute Flexure(
            ColumnDesignCodeKind kind, string sectionType)
        {
            // Both conditions must hold, so SP 63 with an unsupported section still goes live;
            // Shear and Torsion repeat this rule exactly and must change with it.
            if (IsSupportedSection(sectionType) && (kind == ColumnDesignCodeKind.Aci318
                || kind == ColumnDesignCodeKind.Sp63))
                return kind == ColumnDesignCodeKind.Aci318 ? Code("ACI-318-14") : Code("SP63.13330");
            return Live();
        }

        public static BeamCheckRoute Shear(
            ColumnDesignCodeKind kind, string sectionType)
        {
            if (IsSupportedSection(sectionType) && (kind == ColumnDesignCodeKind.Aci318
                || kind == ColumnDesignCodeKind.Sp63))
                return kind == ColumnDesignCodeKind.Aci318 ? Code("ACI-318-14") : Code("SP63.13330");
            return Live();
        }

        public static BeamCheckRoute Torsion(
            ColumnDesignCodeKind kind, string sectionType)
        {
            if (IsSupportedSection(sectionType) && (kind == ColumnDesignCodeKind.Aci318
                || kind == ColumnDesignCodeKind.Sp63))
                return kind == ColumnDesignCodeKind.Aci318 ? Code("ACI-318-14") : Code("SP63.13330");
            return Live();
        }

        public static BeamCheckRoute Serviceability(ColumnDesignCodeKind kind)
        {
            // Any kind other than Aci318 and Sp63 uses the live engine, independent of section
            // type.
            if (kind == ColumnDesignCodeKind.Aci318) return Code("ACI-318-14");
            if (kind == ColumnDesignCodeKind.Sp63) return Code("SP63.13330");
            return Live();
        }

        public static string CompactLine(int language, string sectionType)
        {
            ColumnDesignCodeKind kind = ActiveKind();
            string flexure = SourceWord(Flexure(kind, sectionType), language);
            string shear = SourceWord(Shear(kind, sectionType), language);
            string torsion = SourceWord(Torsion(kind, sectionType), language);
            string serve = SourceWord(Serviceability(kind), language);
            // Language 1 selects Arabic and 2 Russian; any other value gives English, and the same
            // serve label appears for deflection and crack.
            if (language == 1)
                return "انعطاف " + flexure + " · قص " + shear +
                    " · فتل " + torsion + " · سهم " + serve +
                    " · شق " + serve;
            if (language == 2)
                return "изгиб " + flexure + " · срез " + shear +
                    " · кручение " + torsion + " · прогиб " + serve +
                    " · трещина " + serve;
            return "Flexure " + flexure + " · Shear " + shear +
                " · Torsion " + torsion + " · Deflection " + serve +
                " · Crack " + serve;
        }

        public static string FormatRule(int language)
        {
            // Chosen by language like CompactLine; the Russian text is shorter and leaves out the
            // bar-spacing versus crack-width distinction.
            if (language == 1)
                return "ملكية الفحص: ACI وSP 63 يملكان الانعطاف والقص والفتل لكل شكل يدعمه المصمم، والسهم وفحص الشق. شق ACI هو تباعد القضبان. شق SP 63 هو عرض الشق. الكود السوري يبقى على المحرك الحي، لأن بنود الطبعة 6 غير مُدخلة سطراً بسطر. اسم الجهة يُطبع مع كل فتحة.";
            if (language == 2)
                return "ACI и SP 63 считают изгиб, срез, кручение, прогиб и трещины. Сирийский код остаётся на AMS Live. Источник указан у каждого пролёта.";
            return "ACI and SP 63 own flexure, shear, torsion, deflection, and crack control. ACI crack control is a bar-spacing limit. SP 63 crack control is a crack width. The Syrian code stays on the live engine, because the 6th-edition clauses are not entered line by line. The owner is printed on each span.";
        }

        private static ColumnDesignCodeKind ActiveKind()
        {
            // Any exception while reading or converting codeNo falls back to Aci318.
            try { return (ColumnDesignCodeKind)Globals.codeNo; }
            catch { return ColumnDesignCodeKind.Aci318; }
        }

        private static BeamCheckRoute Code(string engineId)
        {
            // Both fields are assigned before return, so the struct is built without a
            // constructor.
            BeamCheckRoute route;
            route.Source = BeamFormulaSource.CodeEquation;
            route.EngineId = engineId;
            return route;
        }

        private static BeamCheckRoute Live()
        {
            BeamCheckRoute route;
            route.Source = BeamFormulaSource.LiveEngine;
            route.EngineId = LiveEngineId;
            return route;
        }

        private static string SourceWord(BeamCheckRoute route, int language)
        {
            // Code routes map by EngineId prefix to ACI or SP 63, otherwise to the id itself, or
            // empty when null.
            if (route.Source == BeamFormulaSource.CodeEquation)
            {
                if (route.EngineId != null && route.EngineId.StartsWith("ACI", StringComparison.Ordinal)) return "ACI";
                if (route.EngineId != null && route.EngineId.StartsWith("SP", StringComparison.Ordinal)) return "SP 63";
                return route.EngineId ?? "";
            }
            // Live routes print the Arabic word for language 1 and "Live" for every other
            // language.
            if (language == 1) return "حي";
            if (language == 2) return "Live";
            return "Live";
        }
    }
}
