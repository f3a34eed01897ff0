/*
 * Static conversions between metric and imperial ballistic units, plus a kinetic-energy formula;
 * each pair of conversions is exact inverses of each other. The velocity and mass conversions
 * multiply in double precision and round to float only once.
 */
using Microsoft.Xna.Framework;

namespace ShootingRange
{
    class Units
    {
        public static float ConvertInToM(float inches)
        {
            return inches * 0.0254f;            //0.0254m equal 1 inches
        }
        public static float ConvertMToIn(float meters)
        {
            return meters / 0.0254f;
        }

        /// <summary>
        /// One degree holds 60 MOA, so 1 MOA is 1/60° ≈ 0.000291 rad.
        /// </summary>
        public static float ConvertMOAToRad(float moa)
        {
            float degs = moa / 60.0f;
            return MathHelper.ToRadians(degs);
        }
        public static float ConvertRadToMOA(float rad)
        {
            float degs = MathHelper.ToDegrees(rad);
            return degs * 60.0f;

        }
        public static float ConvertMpsToFps(float metersPerSecond)
        {
            // For example, 800 m/s × 3.2808399 ≈ 2624.7 fps.
            return (float)(metersPerSecond * 3.2808399);
        }

        public static float ConvertFpsToMps(float feetPerSecond)
        {
            return (float)(feetPerSecond / 3.2808399);
        }
        
        public static float ConvertGrainsToGrams(float grains)
        {
            return (float)(grains * 0.06479891);
        }

        public static float ConvertGramsToGrains(float grams)
        {
            return (float)(grams / 0.06479891);
        }
        
        // With the mass in kilograms and the speed in metres per second, the energy is in joules.
        public static float ComputeKineticEnergyJoules(
            float massKilograms,
            float speedMetersPerSecond)
        {
            // For example, 0.01 kg at 800 m/s gives 0.5 × 0.01 × 640000 = 3200 J.
            return 0.5f * massKilograms * speedMetersPerSecond * speedMetersPerSecond;
        }
    }
}
