/*
 * Plain property bags for loads on frame members: a distributed load with a uniform value plus
 * four value and distance pairs, a point load with one value and one distance, and a uniform
 * temperature change. Each links to a pattern only through an integer index, and none of them
 * validates or converts what it stores.
 */
namespace MIBEZO.Classes
{
    /// <summary>
    /// Legacy-compatible distributed line load storage.
    /// </summary>
    public class StructuralDistributedLoad
    {
        public int PatternIndex { get; set; }

        public int LoadType { get; set; }

        public int Direction { get; set; }

        public int Style { get; set; }

        /// <summary>
        /// Uniform is kept apart from the four Value and Distance pairs, and nothing here links it
        /// to them.
        /// </summary>
        public double Uniform { get; set; }

        public double Value1 { get; set; }
        public double Value2 { get; set; }
        public double Value3 { get; set; }
        public double Value4 { get; set; }

        public double Distance1 { get; set; }
        public double Distance2 { get; set; }
        public double Distance3 { get; set; }
        public double Distance4 { get; set; }
    }

    /// <summary>
    /// Legacy-compatible concentrated point load storage.
    /// </summary>
    public class StructuralPointLoad
    {
        public int PatternIndex { get; set; }

        public int LoadType { get; set; }

        public int Direction { get; set; }

        public int Style { get; set; }

        public double Value { get; set; }
        public double Distance { get; set; }
    }

    /// <summary>
    /// Legacy-compatible frame temperature load storage.
    /// </summary>
    public class StructuralFrameTemperatureLoad
    {
        public int PatternIndex { get; set; }
        public double UniformTemperatureChange { get; set; }

        /// <summary>
        /// This is an int rather than a bool, so any integer can be stored, and no code here maps
        /// values to meanings.
        /// </summary>
        public int IncludeJointTemperatures { get; set; }
    }
}
