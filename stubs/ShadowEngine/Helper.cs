// Stand-in for ShadowEngine.Helper (ShadowEngine library): angle conversion used by the camera.
using System;

namespace ShadowEngine
{
    public class Helper
    {
        // Degrees to radians: angle·π/180.
        public static float DegreeToRad(double angle)
        {
            return (float)(angle * Math.PI / 180.0);
        }
    }
}
