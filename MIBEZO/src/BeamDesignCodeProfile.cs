/*
 * Resolves which beam design code is active by asking the column code selector on each call. It
 * then returns display labels, engine notes, reference text, scope exclusions and a capability map
 * for that code. When the Syrian code is selected, every text method except CodeId and ShortLabel
 * forwards to SyrianArabBeamCodeProfile. SP 63 and the ACI fallback carry their own strings
 * inline. Language 1 selects Arabic, 2 selects Russian where a Russian branch exists, and any
 * other value selects English. FormatMappedCapabilities turns MappedCapabilities into a headed
 * bullet list through StatusTag, and the class holds no state of its own.
 */
using System;
using System.Collections.Generic;

namespace MIBEZO
{
    /// <summary>
    /// The beam design code profile. The active code comes from
    /// <see cref="ColumnDesignCodePack.FromGlobals"/>, the same selector the
    /// column pages use; the Syrian code is served by
    /// <see cref="SyrianArabBeamCodeProfile"/>.
    /// </summary>
    public static class BeamDesignCodeProfile
    {
        /// <summary>
        /// Read anew on every access, so each method reflects the selection current at its call. A
        /// method that tests it twice calls FromGlobals twice.
        /// </summary>
        public static ColumnDesignCodePack ActivePack
        {
            get { return ColumnDesignCodePack.FromGlobals(); }
        }

        public static string CodeId
        {
            get
            {
                // Any kind other than Syrian and Sp63 falls through to the ACI-family id. The
                // Syrian id is the same string as SyrianArabBeamCodeProfile.CodeId, so the two
                // must change together.
                switch (ActivePack.Kind)
                {
                    case ColumnDesignCodeKind.Syrian: return "SAC-RC-6-2024";
                    case ColumnDesignCodeKind.Sp63: return "SP63.13330.2018";
                }
                return "ACI-318-14-family";
            }
        }

        /// <summary>
        /// Prefers the pack's own display name. If DisplayName throws or returns null or empty
        /// text, the exception is swallowed and CodeId is returned instead, so the caller still
        /// gets non-empty text.
        /// </summary>
        public static string ShortLabel(int language)
        {
            try
            {
                string name = ActivePack.DisplayName(language);
                if (!string.IsNullOrEmpty(name)) return name;
            }
            catch { }
            return CodeId;
        }

        /// <summary>
        /// Same three-way dispatch as the other text methods: Syrian forwards to its profile, while
        /// SP 63 and the ACI fallback pick an inline string by language.
        /// </summary>
        public static string EngineDisplayName(int language)
        {
            if (ActivePack.Kind == ColumnDesignCodeKind.Syrian)
                return SyrianArabBeamCodeProfile.EngineDisplayName(language);
            if (ActivePack.Kind == ColumnDesignCodeKind.Sp63)
            {
                if (language == 1) return "AMS → SP 63.13330 (انعطاف/قص مستطيل)";
                if (language == 2) return "AMS → СП 63.13330 (изгиб/срез)";
                return "AMS → SP 63.13330 (rect. flexure / shear)";
            }
            if (language == 1) return "ACI 318-14 للمسار المعتاد · المحرك الحي لباقي الأشكال";
            if (language == 2) return "ACI 318-14 (R/T/L) · AMS Live";
            return "ACI 318-14 for R/T/L · live engine otherwise";
        }

        /// <summary>
        /// The Russian notes leave out the serviceability checks and the certificate disclaimer
        /// that the Arabic and English notes carry.
        /// </summary>
        public static string EngineNote(int language)
        {
            if (ActivePack.Kind == ColumnDesignCodeKind.Syrian)
                return SyrianArabBeamCodeProfile.EngineNote(language);
            if (ActivePack.Kind == ColumnDesignCodeKind.Sp63)
            {
                if (language == 1)
                    return "انعطاف وقص وفتل كل الأشكال المدعومة وفق SP 63.13330.2018، وسهمه وعرض شقه. ليست شهادة قانونية.";
                if (language == 2)
                    return "Изгиб, срез и кручение поддерживаемых сечений по СП 63.13330.2018.";
                return "Flexure, shear, and torsion of every supported shape per SP 63.13330.2018, plus its " +
                    "deflection and crack width. Not a legal certificate.";
            }
            if (language == 1)
                return "انعطاف وقص وفتل كل الأشكال المدعومة وفق ACI 318-14، وسهم برانسون وتباعد قضبان الشد. ليست شهادة قانونية.";
            if (language == 2)
                return "Изгиб, срез и кручение поддерживаемых сечений по ACI 318-14.";
            return "Flexure, shear, and torsion of every supported shape per ACI 318-14, plus Branson " +
                "deflection and the tension-bar spacing limit. Not a legal certificate.";
        }

        public static string ReferenceBlock(int language)
        {
            if (ActivePack.Kind == ColumnDesignCodeKind.Syrian)
                return SyrianArabBeamCodeProfile.ReferenceBlock(language);
            if (ActivePack.Kind == ColumnDesignCodeKind.Sp63)
            {
                // Only Arabic has its own block in this branch, so language 2 receives the English
                // text. CodeId is read again here and resolves to the SP 63 id.
                if (language == 1)
                    return "المراجع:" + Environment.NewLine +
                        "· SP 63.13330.2018 Concrete and reinforced concrete structures" + Environment.NewLine +
                        "· SP 14.13330 (زلزال — عند التطبيق)" + Environment.NewLine +
                        "معرّف داخلي: " + CodeId;
                return "References:" + Environment.NewLine +
                    "· SP 63.13330.2018 Concrete and reinforced concrete structures" + Environment.NewLine +
                    "· SP 14.13330 (seismic, when applied)" + Environment.NewLine +
                    "Internal id: " + CodeId;
            }
            // The ACI block lists a single reference line, and language 2 again falls to English.
            if (language == 1)
                return "المراجع:" + Environment.NewLine + "· ACI 318 (عائلة φ / ρ)" + Environment.NewLine + "معرّف داخلي: " + CodeId;
            return "References:" + Environment.NewLine + "· ACI 318 family (φ / ρ)" + Environment.NewLine + "Internal id: " + CodeId;
        }

        /// <summary>
        /// Returns a fresh array on each call. For SP 63 and ACI only Arabic and English lists
        /// exist, so language 2 gets the English entries.
        /// </summary>
        public static string[] NotClaimedItems(int language)
        {
            if (ActivePack.Kind == ColumnDesignCodeKind.Syrian)
                return SyrianArabBeamCodeProfile.NotClaimedItems(language);
            if (ActivePack.Kind == ColumnDesignCodeKind.Sp63)
            {
                if (language == 1)
                    return new[]
                    {
                        "مسح كل أوضاع المقطع المكاني على طول الجائز؛ الفتل يستخدم الفحص المسموح على المقطع القائم",
                        "شهادة مطابقة قانونية لمشروع محدد"
                    };
                return new[]
                {
                    "A scan of every spatial section along the member; torsion uses the permitted normal-section check",
                    "Project-specific legal conformity certificate"
                };
            }
            if (language == 1)
                return new[] { "شهادة مطابقة قانونية ACI لمشروع محدد" };
            return new[] { "Project-specific ACI legal conformity certificate" };
        }

        /// <summary>
        /// Syrian returns its seven-entry map, SP 63 builds four entries here and any other kind
        /// three. Ids such as flange_tl recur across codes, while their notes carry the
        /// code-specific limits.
        /// </summary>
        public static SyrianCodeMappedItem[] MappedCapabilities()
        {
            if (ActivePack.Kind == ColumnDesignCodeKind.Syrian)
                return SyrianArabBeamCodeProfile.MappedCapabilities();
            if (ActivePack.Kind == ColumnDesignCodeKind.Sp63)
            {
                return new[]
                {
                    Item("flexure_r", "انعطاف كل الأشكال", "Flexure, all shapes",
                        SyrianCodeMapStatus.ImplementedPendingClauseLock,
                        "SP 63: مستطيل، وجناح في الضغط، وقطعة دائرية بكتلة Rb",
                        "SP 63 rectangle, flange in compression, and a circular segment with the Rb block"),
                    Item("shear", "قص كل الأشكال", "Shear, all shapes",
                        SyrianCodeMapStatus.ImplementedPendingClauseLock,
                        "Sp63Design.RequiredQsw (8.1.31–8.1.33)",
                        "Sp63Design.RequiredQsw (8.1.31–8.1.33)"),
                    Item("torsion", "فتل كل الأشكال", "Torsion, all shapes",
                        SyrianCodeMapStatus.ImplementedPendingClauseLock,
                        "SP 63 (8.66) و(8.75–8.77) على مستطيل الأسوارة المغلقة",
                        "SP 63 (8.66) and (8.75–8.77) on the closed-stirrup rectangle"),
                    Item("flange_tl", "شفة T/L (أسوارة واحدة)", "T/L single flange stirrup",
                        SyrianCodeMapStatus.AdvisoryAligned,
                        "أسوارة مغلقة بعرض الشفة · ≤2hf/400مم",
                        "One closed stirrup across flange · ≤2hf/400mm")
                };
            }
            // ACI fallback map, with shear and torsion merged under the single id shear_torsion.
            return new[]
            {
                Item("flexure", "انعطاف كل الأشكال", "Flexure, all shapes",
                    SyrianCodeMapStatus.ImplementedPendingClauseLock,
                    "معادلة ACI 318-14 (β1 وانفعال 0.005). الجناح السفلي يُقلب إلى جناح ضغط",
                    "ACI 318-14 equation (β1, εt=0.005). A bottom flange is turned into the compression flange"),
                Item("shear_torsion", "قص + فتل كل الأشكال", "Shear + torsion, all shapes",
                    SyrianCodeMapStatus.ImplementedPendingClauseLock,
                    "معادلة ACI 318-14: φ=0.75 وVc وTth",
                    "ACI 318-14: φ=0.75, Vc, and Tth"),
                Item("flange_tl", "شفة T/L (أسوارة واحدة)", "T/L single flange stirrup",
                    SyrianCodeMapStatus.AdvisoryAligned,
                    "أسوارة مغلقة بعرض الشفة · ≤5hf/450مم",
                    "One closed stirrup across flange · ≤5hf/450mm")
            };
        }

        /// <summary>
        /// The header has a Russian form, but each line takes the Arabic title and note only for
        /// language 1. Language 2 therefore gets a Russian header over English lines. Lines are
        /// joined with Environment.NewLine and carry no trailing break, so an empty map yields the
        /// header alone.
        /// </summary>
        public static string FormatMappedCapabilities(int language)
        {
            SyrianCodeMappedItem[] items = MappedCapabilities();
            var sb = new List<string>();
            sb.Add(language == 1 ? "خريطة المطابقة (استرشادية):" :
                language == 2 ? "Карта соответствия:" : "Mapping status (advisory):");
            for (int i = 0; i < items.Length; i++)
            {
                SyrianCodeMappedItem it = items[i];
                string title = language == 1 ? it.TitleAr : it.TitleEn;
                string note = language == 1 ? it.NoteAr : it.NoteEn;
                sb.Add("· [" + StatusTag(it.Status, language) + "] " + title + " — " + note);
            }
            return string.Join(Environment.NewLine, sb.ToArray());
        }

        /// <summary>
        /// Any status other than the two named ones reads as not claimed. Language 2 uses the
        /// English tags.
        /// </summary>
        static string StatusTag(SyrianCodeMapStatus s, int language)
        {
            if (language == 1)
            {
                if (s == SyrianCodeMapStatus.AdvisoryAligned) return "مواءمة";
                if (s == SyrianCodeMapStatus.ImplementedPendingClauseLock) return "منفّذ/بانتظار قفل بند";
                return "غير مُدّعى";
            }
            if (s == SyrianCodeMapStatus.AdvisoryAligned) return "aligned";
            if (s == SyrianCodeMapStatus.ImplementedPendingClauseLock) return "pending lock";
            return "not claimed";
        }

        /// <summary>
        /// Copies its six arguments into a new SyrianCodeMappedItem in the order id, Arabic title,
        /// English title, status, Arabic note, English note.
        /// </summary>
        static SyrianCodeMappedItem Item(string id, string ar, string en,
            SyrianCodeMapStatus st, string noteAr, string noteEn)
        {
            return new SyrianCodeMappedItem
            {
                Id = id,
                TitleAr = ar,
                TitleEn = en,
                Status = st,
                NoteAr = noteAr,
                NoteEn = noteEn
            };
        }
    }
}
