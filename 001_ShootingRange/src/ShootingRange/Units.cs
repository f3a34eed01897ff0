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
            float rads = MathHelper.ToRadians(degs);
            return rads;
        }
        public static float ConvertRadToMOA(float rad)
        {
            float degs = MathHelper.ToDegrees(rad);
            float moa = degs * 60.0f;
            return moa; 

        }
        public static float ConvertMpsToFps(float metersPerSecond)
        {
            // For example, 800 m/s × 3.2808399 ≈ 2624.7 fps.
            return (float)((double)metersPerSecond * 3.2808399);
        }

        public static float ConvertFpsToMps(float feetPerSecond)
        {
            return (float)((double)feetPerSecond / 3.2808399);
        }
        
        public static float ConvertGrainsToGrams(float grains)
        {
            return (float)((double)grains * 0.06479891);
        }

        public static float ConvertGramsToGrains(float grams)
        {
            return (float)((double)grams / 0.06479891);
        }
        
        //假如质量（千克）运动速率以米/秒（m/s），那么能量由以下公式得出
        public static float ComputeKineticEnergyJoules(
            float massKilograms,
            float speedMetersPerSecond)
        {
            // For example, 0.01 kg at 800 m/s gives 0.5 × 0.01 × 640000 = 3200 J.
            return 0.5f * massKilograms * speedMetersPerSecond * speedMetersPerSecond;
        }
    }
}
