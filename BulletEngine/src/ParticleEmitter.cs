using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace BulletEngine
{
	public class ParticleEmitter
	{
		private ParticleSystem particleSystem;
        private float timeBetweenParticles;
		private Vector3 previousPosition;
		private float timeLeftOver = 0;

		/// <summary>
		/// Constructs a new emitter to trail particles from the specified positon.
		/// </summary>
        public ParticleEmitter(ParticleSystem particleSystem, float particlesPerSecond, Vector3 initialPosition)
		{
			this.particleSystem = particleSystem;
            this.timeBetweenParticles = 1.0f / particlesPerSecond;
			this.previousPosition = initialPosition;
		}

		/// <summary>
		/// Updates the trail emitter, creating 
		/// the correct number of particles for how far the emitter 
		/// has moved since the last update.
		/// </summary>
        public void Update(double elapsedGameTime, Vector3 newPosition)
		{
            float elapsedGameTimef = (float)elapsedGameTime;

			// Only emit if time has passed since the last frame
			if (elapsedGameTimef > 0)
			{
                Vector3 velocity = (newPosition - previousPosition) / elapsedGameTimef;

                float timeSinceLastParticle = timeLeftOver + elapsedGameTimef;
                float currentTime = -timeLeftOver;

				// keep making particles until we 'run out of time.'
                while (timeSinceLastParticle > timeBetweenParticles)
				{
					// figure out where the particle should have been created at, so that
					// we have a nice even trail of particles
                    currentTime += timeBetweenParticles;
                    timeSinceLastParticle -= timeBetweenParticles;

                    float mu = currentTime / elapsedGameTimef;
                    Vector3 partPosition = Vector3.Lerp(previousPosition, newPosition, mu);

					// create the particle
                    particleSystem.AddParticle(partPosition, velocity);
				}

				// save any leftover time for the next frame update.
                timeLeftOver = timeSinceLastParticle;
			}

			// save our current position for the next frame update.
            previousPosition = newPosition;
		}
	}
}
