using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework;

namespace BulletEngine
{
    /// <summary>
    /// This class loads and saves high scores within the current game session. To persist high scores, use
    /// GamerServices to attach high scores to a profile for the current player.
    /// </summary>
    public abstract class HighScoreManager<T> : GameObjectBase
        where T : HighScoreManager<T>.HighScoreBase
    {

        #region Nested Types
        public abstract class HighScoreBase
        {
            public DateTime DateRecorded;
            public string GamerTag;
            public double Score;
            public HighScoreBase()
            {
                DateRecorded = DateTime.Now;
            }
            public virtual int CompareTo(HighScoreBase other)
            {
                return Score.CompareTo(other.Score);
            }
            public static int Compare(HighScoreBase a, HighScoreBase b)
            {
                return a.CompareTo(b);
            }
        }

        #endregion Nested Types

        public HighScoreManager(GameBase game) : base(game)
        {
            Visible = false;
        }

        public override void Initialize()
        {
            
            base.Initialize();
        }

        public override void Update(DualGameTime gameTime)
        {


            base.Update(gameTime);
        }




        #region Local Gamer Score Management
        protected List<T> m_TopLocalScores = new List<T>();


        /// <summary>
        /// Attaches high score to player profile (if available) and saves it.
        /// Returns true if the high score makes the top N sorting determined
        /// by T.Compare.
        /// The caller of this function should display the high score entry on
        /// function return.
        /// </summary>
        /// <param name="highScore">The high score to save.</param>
        /// <param name="playerIndex">The player the high score belongs to.</param>
        /// <returns>True if the high score makes the top N sorting. </returns>
        public abstract bool SaveHighScore(T highScore, PlayerIndex playerIndex);
        private const string HighScoresFilename = "HighScores.xml";

        protected bool SaveAllHighScores(PlayerIndex playerIndex)
        {
            GamePlayerData data = Game.GetPlayerData(playerIndex);
            if (data == null)
                return false;
            
            return data.SavePlayerData<List<T>>(HighScoresFilename, m_TopLocalScores);
        }

        protected bool LoadAllHighScores(PlayerIndex playerIndex)
        {
            GamePlayerData data = Game.GetPlayerData(playerIndex);
            if (data == null)
                return false;

            return data.LoadPlayerData<List<T>>(HighScoresFilename, ref m_TopLocalScores);
        }


        #endregion Local Gamer Score Management



    }
}
