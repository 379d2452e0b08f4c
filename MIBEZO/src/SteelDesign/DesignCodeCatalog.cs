using System;
using System.Collections.Generic;

namespace MIBEZO.SteelDesign
{
    /// <summary>
    /// The list of available design codes. <c>All</c> returns every code;
    /// <c>Get(id)</c> looks one up by id and falls back to AISC 360.
    /// </summary>
    public static class DesignCodeCatalog
    {
        public static readonly IDesignCode Aisc360 = new Aisc360DesignCode();
        /// <summary>SP 16.13330.2017 static steel.</summary>
        public static readonly IDesignCode Sp16 = new Sp16DesignCode();

        /// <summary>EN 1993-1-1 has no implementation behind this record: it reports
        /// Unsupported, never a silent fallback to AISC 360.</summary>
        public static readonly IDesignCode En1993 = new FutureDesignCode("EN1993-1-1");

        public static IReadOnlyList<IDesignCode> All
        {
            // A new array on every read, so callers cannot reorder or replace the shared list; the
            // order here is the order of the choice list.
            get { return new IDesignCode[] { Aisc360, Sp16, En1993 }; }
        }

        /// <summary>
        /// Blank, null or unknown ids all resolve to AISC 360; an unimplemented code is returned
        /// only when asked for by its exact id.
        /// </summary>
        public static IDesignCode Get(string id)
        {
            if (!string.IsNullOrWhiteSpace(id))
            {
                string wanted = id.Trim();
                foreach (IDesignCode code in All)
                {
                    if (string.Equals(code.Id, wanted, StringComparison.OrdinalIgnoreCase))
                        return code;
                }
            }
            return Aisc360;
        }
    }
}
