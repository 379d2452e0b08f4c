namespace MIBEZO
{
    /// <summary>How the equivalent lateral base shear is spread over the storeys.</summary>
    public enum ElfSpread
    {
        /// <summary>F_x proportional to w_x h_x^K.</summary>
        Power,
        /// <summary>A top force F_t = FtFraction * V, the rest proportional to w_x h_x.</summary>
        TopForce
    }

    /// <summary>
    /// Equivalent lateral force coefficients of one load pattern (SeismicElf.Evaluate): the
    /// seismic coefficient Cs (V = Cs * W), the height exponent K and the spread rule.
    /// </summary>
    public class ElfForces
    {
        public double Cs;
        public double K = 1.0;
        public ElfSpread Spread = ElfSpread.Power;
        public double FtFraction;
    }
}
