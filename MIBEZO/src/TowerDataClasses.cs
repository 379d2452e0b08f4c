namespace MIBEZO
{
    // Ana bir çalışma katıyla ilgili radyo buton verileri.
    public class MainLevelData
    {
        public double Height { get; set; }
        public double Width { get; set; }

        public bool AddRingBeam { get; set; }
        public bool AddCrossBracing { get; set; }
        public bool AddDiamondBracing { get; set; }
        public bool AddPlusBracing { get; set; }
        public bool AddTriangleStiffening { get; set; }

        // Bu Main üçgenin içine çizilecek yatay elemanlar (Ring, Cross vb.) için hesaplanmış alt yükseklik limiti
        public double ConnectionHeight { get; set; }

        // Kullanıcının UI üzerinden seçtiği farklı kesit override'ları
        public int SectionMainChordOverride { get; set; }
        /// <summary>
        /// Override values are plain ints that start at zero; nothing in this class marks zero as
        /// "no override".
        /// </summary>
        public int SectionBracingOverride { get; set; }
        public int SectionRingBeamOverride { get; set; }
        public int SectionCrossBracingOverride { get; set; }
        public int SectionDiamondBracingOverride { get; set; }
        public int SectionPlusBracingOverride { get; set; }
        public int SectionTriangleStiffeningOverride { get; set; }

    }

    // Alt çalışma katlarıyla ilgili buton ve parametre verileri.(Triangle height seperately)
    public class AdditionalLevelData
    {
        /// <summary>
        /// Key that TriangleHeightData.LevelIndex refers to when matching triangle heights to this
        /// sub-level.
        /// </summary>
        public int LevelIndex { get; set; }
        public double RelativeHeight { get; set; } // Kullanıcının gireceği yükseklik değeri

        public bool AddRingBeam { get; set; }
        public bool AddCrossBracing { get; set; }
        public bool AddDiamondBracing { get; set; }
        public bool AddPlusBracing { get; set; }

        // Kullanıcının UI üzerinden seçtiği farklı kesit override'ları
        public int SectionRingBeamOverride { get; set; }
        /// <summary>
        /// Each section override sits beside the bracing flag of the same name; the flag and the
        /// override are set independently.
        /// </summary>
        public int SectionCrossBracingOverride { get; set; }
        public int SectionDiamondBracingOverride { get; set; }
        public int SectionPlusBracingOverride { get; set; }
    }

    // Üçgen yüksekliklerini saklayan yardımcı sınıf
    public class TriangleHeightData
    {
        // Hangi çalışma katının(data.AdditionalLevels) üçgenlerine ait olduğu
        public int LevelIndex { get; set; }
        /// <summary>
        /// Heights for one level's triangles held as a single string, empty by default.
        /// </summary>
        public string Heights { get; set; } = "";
    }
}
