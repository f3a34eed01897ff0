/*
 * Lets drawing code set world, view and projection matrices uniformly.
 */
using Microsoft.Xna.Framework;

namespace BulletEngine
{
    public interface IEffectMatrices
    {
        Matrix World { get; set; }
        Matrix View { get; set; }
        Matrix Projection { get; set; }
    }
}
