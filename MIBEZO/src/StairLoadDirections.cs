/*
 * Integer codes for stair load directions, plus helpers that group Gravity with GravityProjection,
 * map GravityProjection to Gravity for analysis, and flag which codes use plan length.
 */
using MIBEZO.Classes;

namespace MIBEZO
{
    public static class StairLoadDirections
    {
        public const int Local1 = 0;
        public const int Local2 = 1;
        public const int Local3 = 2;
        public const int GlobalX = 3;
        public const int GlobalY = 4;
        public const int Gravity = 5;
        public const int GravityProjection = 6;

        public static bool IsGravityFamily(int direction)
        {
            return direction == Gravity || direction == GravityProjection;
        }

        public static int ToAnalysisDirection(int direction)
        {
            // GravityProjection (6) becomes Gravity (5); every other value, even one outside 0–6,
            // passes through unchanged.
            return direction == GravityProjection ? Gravity : direction;
        }

        public static bool UsesPlanLength(int direction)
        {
            // True for every code except Gravity, so GravityProjection (6) uses plan length while
            // Gravity (5) does not.
            return direction != Gravity;
        }
    }
}
