namespace MIBEZO
{
    /// <summary>
    /// Structured result for a flexural design call.
    /// </summary>
    public struct AmsLiveBeamFlexureResult
    {
        /// <summary>
        /// A negative steel area marks a failed flexural design on that face.
        /// </summary>
        public double AsTop;
        public double AsBot;
        /// <summary>
        /// Failed when either face could not be designed.
        /// </summary>
        public bool Inadequate { get { return AsTop < 0 || AsBot < 0; } }
    }

    /// <summary>Structured result for a shear design call.</summary>
    public struct AmsLiveBeamShearResult
    {
        public double Ast;
        /// <summary>
        /// A negative area marks a failed shear design.
        /// </summary>
        public bool Inadequate { get { return Ast < 0; } }
    }

    /// <summary>
    /// Structured result for a combined shear and torsion design call.
    /// </summary>
    public struct AmsLiveBeamVTResult
    {
        public double AstShear;
        public double At;
        public double AstTotal;
        public double Al;
        public bool TorsionRequired;
        public double ThresholdTorsionKNm;
        /// <summary>
        /// Only the combined total decides failure; the separate shear and torsion areas are not
        /// checked here.
        /// </summary>
        public bool Inadequate { get { return AstTotal < 0; } }
    }
}
