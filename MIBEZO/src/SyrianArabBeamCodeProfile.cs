/*
 * Holds the fixed text for the Syrian sixth-edition beam profile: titles, annex names, labels,
 * engine notes, scope exclusions, a reference list and a seven-entry capability map.
 * SyrianCodeMappedItem is the plain record that carries one map entry. Every profile member is
 * static and holds no state. BeamDesignCodeProfile forwards to this class when the Syrian code is
 * active, and the mapping formatter and status tags here mirror those there. Language 1 selects
 * Arabic, 2 selects Russian where a Russian branch exists, and any other value selects English.
 */
using System;

namespace MIBEZO
{
    /// <summary>Beam capability mapping for the 6th-edition Syrian Code (advisory tiers).</summary>
    public sealed class SyrianCodeMappedItem
    {
        /// <summary>
        /// Key of the entry, which neither formatter prints.
        /// </summary>
        public string Id;
        public string TitleAr;
        public string TitleEn;
        /// <summary>
        /// Formatters turn this into a tag. Only AdvisoryAligned and ImplementedPendingClauseLock
        /// have their own text, and any other value reads as not claimed.
        /// </summary>
        public SyrianCodeMapStatus Status;
        public string NoteAr;
        public string NoteEn;
    }

    /// <summary>
    /// Syrian Arab Code — Reinforced Concrete, 6th edition 2024 — beam profile.
    /// This layer carries bilingual labels, reference IDs, and scope limits.
    /// </summary>
    public static class SyrianArabBeamCodeProfile
    {
        /// <summary>
        /// Same string that BeamDesignCodeProfile.CodeId returns for the Syrian kind;
        /// ReferenceBlock ends with it.
        /// </summary>
        public const string CodeId = "SAC-RC-6-2024";
        public const int EditionNumber = 6;
        public const int EditionYear = 2024;

        public const string FullTitleAr =
            "الكود العربي السوري لتصميم وتنفيذ المنشآت بالخرسانة المسلحة — الطبعة السادسة 2024";
        public const string FullTitleEn =
            "Syrian Arab Code for Design and Implementation of Reinforced Concrete Structures — 6th ed. 2024";

        public const string SeismicAnnexAr =
            "الملحق رقم 2 — تصميم وتحقيق المباني والمنشآت المقاومة للزلازل — الطبعة الرابعة 2024";
        public const string SeismicAnnexEn =
            "Annex 2 — Seismic design — 4th ed. 2024";

        public const string DetailsAnnexAr =
            "الملحق رقم 3 — التفاصيل والرسومات — الطبعة الرابعة 2018";
        public const string DetailsAnnexEn =
            "Annex 3 — Details and drawings — 4th ed. 2018";

        /// <summary>
        /// BeamDesignCodeProfile.ShortLabel does not call this, since it takes the pack's display
        /// name. EngineDisplayName embeds the Arabic form.
        /// </summary>
        public static string ShortLabel(int language)
        {
            if (language == 2)
                return "Сирийский RC код изд. 6 / 2024";
            if (language == 1)
                return "كود سوري RC طبعة 6 / 2024";
            return "Syrian RC Code 6th / 2024";
        }

        /// <summary>
        /// The Arabic name is built from ShortLabel(1), while the Russian and English names are
        /// written out in full, so a label change must be made in both places.
        /// </summary>
        public static string EngineDisplayName(int language)
        {
            if (language == 1)
                return "AMS Live → " + ShortLabel(1) + " (مطابقة استرشادية)";
            if (language == 2)
                return "AMS Live → сирийский код изд. 6/2024 (ориентир)";
            return "AMS Live → Syrian RC 6th/2024 (advisory mapping)";
        }

        /// <summary>
        /// Each language gets one concatenated paragraph, and the Russian text leaves out the list
        /// of modelled checks.
        /// </summary>
        public static string EngineNote(int language)
        {
            if (language == 1)
                return "الكود العربي السوري لتصميم وتنفيذ المنشآت بالخرسانة المسلحة — الطبعة السادسة 2024. " +
                    "المحرك يطبّق نماذج AMS Live (انعطاف/قص+فتل/سهم/شق/Ld/Ktr) باتجاه هذا المرجع. " +
                    "ليست شهادة قانونية مرقّمة من نقابة المهندسين.";
            if (language == 2)
                return "Syrian Arab Code for Design and Implementation of Reinforced Concrete Structures — 6th ed. 2024. " +
                    "AMS Live models mapped toward this reference — not a syndicate legal certificate.";
            return "Syrian Arab Code for Design and Implementation of Reinforced Concrete Structures — 6th ed. 2024. " +
                "AMS Live models (flexure/shear+torsion/defl/crack/Ld/Ktr) mapped toward this reference. " +
                "Not a numbered legal certificate from the Engineers Syndicate.";
        }

        /// <summary>
        /// Returns two exclusions per language in a fresh array on each call, so a caller may alter
        /// it without affecting later results.
        /// </summary>
        public static string[] NotClaimedItems(int language)
        {
            if (language == 1)
                return new[]
                {
                    "شهادة مطابقة قانونية مرقّمة من نقابة المهندسين",
                    "قفل بند-ببند لكل فقرة في الطبعة 6 قبل الاعتماد الرسمي للمشروع"
                };
            if (language == 2)
                return new[]
                {
                    "Юридический сертификат соответствия",
                    "Построчная фиксация всех пунктов изд. 6"
                };
            return new[]
            {
                "Numbered legal conformity certificate from the Engineers Syndicate",
                "Clause-by-clause lock of every 6th-edition article before project certification"
            };
        }

        /// <summary>
        /// Arabic has its own block, while language 2 and any other value get English. Lines are
        /// separated by Environment.NewLine, with the internal id last and no trailing break.
        /// </summary>
        public static string ReferenceBlock(int language)
        {
            if (language == 1)
            {
                return
                    "المراجع المعتمدة في AMS:" + Environment.NewLine +
                    "· " + FullTitleAr + Environment.NewLine +
                    "· " + SeismicAnnexAr + Environment.NewLine +
                    "· " + DetailsAnnexAr + Environment.NewLine +
                    "معرّف داخلي: " + CodeId;
            }
            return
                "AMS adopted references:" + Environment.NewLine +
                "· " + FullTitleEn + Environment.NewLine +
                "· " + SeismicAnnexEn + Environment.NewLine +
                "· " + DetailsAnnexEn + Environment.NewLine +
                "Internal id: " + CodeId;
        }

        /// <summary>Beam modes promoted to Syrian profile worklist.</summary>
        public static SyrianCodeMappedItem[] MappedCapabilities()
        {
            // Seven entries in fixed order, which is the order the formatter prints. Deflection
            // and crack are marked implemented pending a clause lock, and the rest advisory
            // aligned.
            return new[]
            {
                Item("flexure", "انعطاف R/T/L", "Flexure R/T/L",
                    SyrianCodeMapStatus.AdvisoryAligned,
                    "Whitney φ=0.9 / ρmin — نموذج AMS Live",
                    "Whitney φ=0.9 / ρmin — AMS Live model"),
                Item("shear_torsion", "قص + فتل", "Shear + torsion",
                    SyrianCodeMapStatus.AdvisoryAligned,
                    "Tth / At / Al / √(τv²+τt²)",
                    "Tth / At / Al / combined stress"),
                Item("deflection", "سهم فوري وطويل الأمد", "Immediate + long-term deflection",
                    SyrianCodeMapStatus.ImplementedPendingClauseLock,
                    "Ie برانسون · L/250 · λ زحف",
                    "Branson Ie · L/250 · creep λ"),
                Item("crack", "عرض شق تقريبي", "Crack width (approx.)",
                    SyrianCodeMapStatus.ImplementedPendingClauseLock,
                    "حد استرشادي 0.3 مم",
                    "Advisory limit 0.3 mm"),
                Item("seismic_stirrup", "تباعد أساور مناطق لدن", "Plastic-hinge stirrup spacing",
                    SyrianCodeMapStatus.AdvisoryAligned,
                    "باتجاه الملحق 2 / 2024",
                    "Toward Annex 2 / 2024"),
                Item("ld", "طول إرساء Ld", "Development length Ld",
                    SyrianCodeMapStatus.AdvisoryAligned,
                    "cb, Ktr, ψt/ψe/ψs",
                    "cb, Ktr, ψt/ψe/ψs"),
                Item("flange_tl", "شفة T/L (أسوارة واحدة)", "T/L single flange stirrup",
                    SyrianCodeMapStatus.AdvisoryAligned,
                    "أسوارة مغلقة بعرض الشفة · ≤5hf/450مم",
                    "One closed stirrup across flange · ≤5hf/450mm")
            };
        }

        /// <summary>
        /// Same logic as BeamDesignCodeProfile.FormatMappedCapabilities, but always over the Syrian
        /// map whatever code is active. Language 2 gets a Russian header with English lines.
        /// </summary>
        public static string FormatMappedCapabilities(int language)
        {
            SyrianCodeMappedItem[] items = MappedCapabilities();
            var sb = new System.Collections.Generic.List<string>();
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
        /// Tag text matches BeamDesignCodeProfile.StatusTag, so both formatters label statuses
        /// alike; language 2 uses the English tags.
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
        /// Positional factory for one map entry, filling the six fields from its arguments in
        /// order.
        /// </summary>
        static SyrianCodeMappedItem Item(string id, string ar, string en, SyrianCodeMapStatus st,
            string noteAr, string noteEn)
        {
            return new SyrianCodeMappedItem
            {
                Id = id, TitleAr = ar, TitleEn = en, Status = st,
                NoteAr = noteAr, NoteEn = noteEn
            };
        }
    }
}
