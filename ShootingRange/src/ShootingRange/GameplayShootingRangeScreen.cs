/*
 * The screen of a game in play: it creates the mode for the chosen game type and makes it the
 * shell's active game, shows the mode's briefing, pauses the game while another screen is over
 * it, offers to quit to the menu on Start (Escape), and removes the game when it is removed.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using BulletEngine;
using GameStateManagement;

namespace ShootingRange
{
    class GameplayShootingRangeScreen : GameScreen
    {
        ShootingRangeGame.EGameType m_GameType;
        ShootingRangeGame.EGameDifficulty m_Difficulty;
        Rifle.RifleProperties m_Rifle;
        int m_TargetDist;
        Target.EStyle m_TargetStyle;
        int m_Altitude;
        ShootingRangeGame m_Game;

        public GameplayShootingRangeScreen(ShootingRangeGame.EGameType gameType, ShootingRangeGame.EGameDifficulty difficulty,
            Rifle.RifleProperties rifle, int targetDist, Target.EStyle targetStyle, int altitude)
        {
            m_GameType = gameType;
            m_Difficulty = difficulty;
            m_Rifle = rifle;
            m_TargetDist = targetDist;
            m_TargetStyle = targetStyle;
            m_Altitude = altitude;
        }

        public override void OnAddScreen()
        {
            // With no controlling player, player one owns the mode and its high scores.
            PlayerIndex player = ControllingPlayer ?? PlayerIndex.One;
            // Only these five game types create a mode; any other value leaves m_Game null, and
            // the Initialize call below then throws.
            switch (m_GameType)
            {
                case ShootingRangeGame.EGameType.FreePlay:
                    m_Game = new ShootingRangeGameFreePlay(player, m_Difficulty, m_Rifle, m_TargetDist, m_TargetStyle, m_Altitude);
                    break;
                case ShootingRangeGame.EGameType.TimeAttack:
                    m_Game = new ShootingRangeGameTimeAttack(player, m_Difficulty, m_Rifle);
                    break;
                case ShootingRangeGame.EGameType.ZombieHorde:
                    m_Game = new ShootingRangeGameZombies(player, m_Difficulty, m_Rifle);
                    break;
                case ShootingRangeGame.EGameType.RifleGolf:
                    m_Game = new ShootingRangeGameGolf(player, m_Difficulty, m_Rifle);
                    break;
                case ShootingRangeGame.EGameType.ZeroRifle:
                    m_Game = new ShootingRangeGameZero(player, m_Difficulty, m_Rifle);
                    break;
            }
            // The mode is initialized before it becomes the active game, so it has set up its
            // targets before the shell starts running it.
            m_Game.Initialize();
            GameShell.GetTheGame().SetActiveGame(m_Game);

            // The briefing screen covers this one, so Update pauses the game until the player
            // dismisses it.
            if (!string.IsNullOrEmpty(m_Game.BriefingText))
                ScreenManager.AddScreen(new GameplayBriefingScreen(m_Game.BriefingText), ControllingPlayer);
        }

        public override void OnRemoveScreen()
        {
            // This depends on OnAddScreen having run first to create m_Game.
            m_Game.RemoveFromGame();
        }

        public override void Update(DualGameTime gameTime, bool otherScreenHasFocus, bool coveredByOtherScreen)
        {
            // The pause flag is recomputed every frame, so play resumes as soon as an overlay such
            // as the briefing or quit box goes away.
            m_Game.IsPaused = otherScreenHasFocus || coveredByOtherScreen;
            base.Update(gameTime, otherScreenHasFocus, coveredByOtherScreen);
        }

        public override void HandleInput(InputState input)
        {
            PlayerIndex playerIndex;
            // Either input opens the prompt; the matched player index is not used here.
            if (input.IsNewButtonPress(Buttons.Start, ControllingPlayer, out playerIndex) ||
                input.IsNewKeyPress(Keys.Escape, ControllingPlayer, out playerIndex))
            {
                MessageBoxScreen confirmQuit = new MessageBoxScreen("Quit to the main menu?");
                // The player who accepts is passed on to ReturnToMenu; cancelling adds no handler,
                // so play simply resumes.
                confirmQuit.Accepted += (sender, e) => GameShell.GetTheGame().ReturnToMenu(e.PlayerIndex);
                ScreenManager.AddScreen(confirmQuit, ControllingPlayer);
            }
        }
    }
}
