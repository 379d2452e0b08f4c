namespace MIBEZO
{
    /// <summary>
    /// Modal analysis results, one row per modal load case (0-based modal number) and mode.
    /// The analysis sizes the arrays (GetCasesModal / the results reader) and fills them.
    /// </summary>
    class Modals
    {
        /// <summary>Number of modal load cases.</summary>
        public static int NumberAll;
        /// <summary>Modes found over all modal cases.</summary>
        public static int ModesNumberAll;
        /// <summary>Modes kept per modal case.</summary>
        public static int[] ModesN;

        /// <summary>Period (s), frequency (Hz) and circular frequency (rad/s) by [case, mode].</summary>
        public static double[,] Tsec;
        public static double[,] FHertz;
        public static double[,] Womega;

        /// <summary>Participation factor, participating mass ratio, its running sum and the
        /// direction factor by [case, mode, DOF] with DOF 0..5 = UX, UY, UZ, RX, RY, RZ.</summary>
        public static double[,,] ModalL;
        public static double[,,] ModalRMass;
        public static double[,,] SumModalRatio;
        public static double[,,] DirectionFactor;

        /// <summary>Static and dynamic load participation ratios per modal case.</summary>
        public static double[] staticPratioX;
        public static double[] staticPratioY;
        public static double[] staticPratioZ;
        public static double[] dynamicPratioX;
        public static double[] dynamicPratioY;
        public static double[] dynamicPratioZ;

        /// <summary>Response cases that use each modal case.</summary>
        public static int[] responcesInModalN;

        /// <summary>Spectral acceleration and modal amplitude by [case, response, mode].</summary>
        public static double[,,] SaX;
        public static double[,,] SaY;
        public static double[,,] SaZ;
        public static double[,,] AmpX;
        public static double[,,] AmpY;
        public static double[,,] AmpZ;
    }
}
