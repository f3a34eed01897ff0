/*
 * The free-practice mode: it runs the normal ShootingRangeGame with EGameType.FreePlay and labels
 * the target with its distance. It also replaces high-score saving with a method that does
 * nothing, so free-play results are never recorded.
 */
using BulletEngine;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;

namespace ShootingRange
{
    public class ShootingRangeGameFreePlay : ShootingRangeGame
    {
        public ShootingRangeGameFreePlay(PlayerIndex launchPlayer, EGameDifficulty gameDifficulty, Rifle.RifleProperties chosenRifle, int targetDist, Target.EStyle targetStyle, int altitudeMeters) :
            base(launchPlayer, EGameType.FreePlay, gameDifficulty, chosenRifle, targetDist, targetStyle, altitudeMeters)
        {
        }

        public override void Initialize()
        {
            base.Initialize();

            // Runs after base.Initialize, so the base setup is finished before the label is set; a
            // target distance of 300 displays "300 m".
            m_Target.TextToShowBelowTarget = m_TargetDist.ToString() + " m";
        }

        protected override void DrawGameHUD(SpriteBatch spriteBatch, GraphicsDevice graphicsDevice)
        {
            base.DrawGameHUD(spriteBatch, graphicsDevice);
        }

        /// <summary>
        /// This empty override is what keeps free-play results out of the base class's high-score
        /// saving.
        /// </summary>
        protected override void SaveHighScore()
        {
            //don't save score for this game type
        }
    }
}
