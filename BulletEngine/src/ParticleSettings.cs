using System;
using System.Linq;
using Microsoft.Xna.Framework;

namespace BulletEngine
{
    public class ParticleSettings
    {
        /// <summary>
        /// Maximum number of particles that will ever be displayed on screen simultaneously.
        /// </summary>
        public int MaxParticles = 100;

        /// <summary>
        /// Name of the texture used by the particle system.
        /// </summary>
        public string TextureName;

        /// <summary>
        /// Lifespan, in seconds, of a single particle from creation to destruction.
        /// </summary>
        public TimeSpan Duration = TimeSpan.FromSeconds(1);

        /// <summary>
        /// Controls how much particles are influenced by the velocity of the object
        /// </summary>
        public float EmitterVelocitySensitivity = 1;

        /// <summary>
        /// Range of values controlling how much the particles are accelerated.
        /// </summary>
        public Vector3 Gravity = new Vector3(0, 0, 0);

        public float DurationRandomness = 0;

        public float EndVelocity = 1;

        /// <summary>
        /// Range of values controlling the particle color tint.
        /// </summary>
        public Color MinColor = Color.White;
        public Color MaxColor = Color.White;

        public float MinHorizontalVelocity = 0;
        public float MaxHorizontalVelocity = 0;

        public float MinVerticalVelocity = 0;
        public float MaxVerticalVelocity = 0;


        /// <summary>
        /// Range of values controlling the particle rotation speed.
        /// </summary>
        public float MinRotateSpeed = 0;
        public float MaxRotateSpeed = 0;



        /// <summary>
        /// Range of values controlling how large the particles
        /// start out.
        /// </summary>
        public float MinStartSize = 100;
        public float MaxStartSize = 100;

        /// <summary>
        /// Range of values controlling how large the particles
        /// end up when they reach the end of their lives.
        /// </summary>
        public float MinEndSize = 100;
        public float MaxEndSize = 100;
    }
}
