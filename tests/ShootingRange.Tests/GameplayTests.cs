/*
 * End-to-end gameplay tests that drive the real menus with the virtual pad and then read or set
 * game internals by reflection: a time-attack shot and its impact, the time limit and return to
 * the menu, free play's label and quit box, zombie waves, and a paid golf round whose score is
 * saved. Each test runs one script through the shared fixture, and yields scripts from Nav and Pad
 * so that they finish before its next line runs.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using BulletEngine;
using GameStateManagement;
using Xunit;

namespace ShootingRange.Tests
{
    [Collection("Game")]
    public class GameplayTests
    {
        readonly GameFixture m_Fixture;
        public GameplayTests(GameFixture fixture) { m_Fixture = fixture; }

        GameShell Game { get { return m_Fixture.Game; } }

        /// <summary>
        /// Reads the game's private current target.
        /// </summary>
        static Target TargetOf(ShootingRangeGame game) { return Peek.Field<Target>(game, "m_Target"); }

        [Fact]
        public void TimeAttackShotHitsTargetScoresAndLeavesAnImpact()
        {
            m_Fixture.Run(Script());
            IEnumerable Script()
            {
                yield return Nav.Play(Game, ShootingRangeGame.EGameType.TimeAttack);
                Assert.IsType<ShootingRangeGameTimeAttack>(Game.ActiveGame);
                yield return Nav.AimAndFire(Game);

                Target target = TargetOf(Game.ActiveGame);
                // The one impact from the single shot fired above.
                BulletImpact[] impacts = target.GetRecentImpacts(1, false);
                Assert.Single(impacts);
                bool isX;
                // AimAndFire never moves the aim, so a positive score shows that the rifle's
                // starting aim puts the bullet on the target.
                Assert.True(target.ScoreBulletImpactBullseye(impacts[0], out isX) > 0);
                // A non-empty vertex collection in the impact's particle system shows that the
                // impact effect was created.
                Assert.True(Peek.Field<ICollection>(Peek.Field<ParticleSystem>(impacts[0], "m_ParticleSystem"), "m_Vertices").Count > 0);

                // The next shot releases the last bullet's environment map.
                Projectile first = Peek.Field<Rifle>(Game.ActiveGame, "m_Rifle").FiredProjectile;
                yield return Nav.AimAndFire(Game);
                Assert.True(Peek.Field<Microsoft.Xna.Framework.Graphics.RenderTargetCube>(first, "m_EnvMapRenderTarget").IsDisposed);
            }
        }

        [Fact]
        public void TimeAttackEndsAtTheTimeLimitAndBackReturnsToMenu()
        {
            m_Fixture.Run(Script());
            IEnumerable Script()
            {
                yield return Nav.Play(Game, ShootingRangeGame.EGameType.TimeAttack);
                ShootingRangeGame game = Game.ActiveGame;
                yield return Pad.Press(Pad.LeftShoulder);
                Assert.False(game.GameOver);
                // Moves the private clock to 59.9 seconds instead of playing a full round; Until
                // then waits, for up to two minutes, for game over.
                Peek.SetField(game, "m_TimeElapsed", TimeSpan.FromSeconds(59.9));
                yield return Pad.Until(() => game.GameOver, "game over");
                Assert.Equal(ShootingRangeGame.EViewMode.TargetCloseUp, game.ViewMode);
                // Back after game over returns to the main menu and clears ActiveGame.
                yield return Pad.Press(Pad.Back);
                yield return Nav.Active<MainMenuScreen>(Game);
                Assert.Null(Game.ActiveGame);
            }
        }

        [Fact]
        public void FreePlayLabelsTargetAndStartOffersToQuit()
        {
            m_Fixture.Run(Script());
            IEnumerable Script()
            {
                yield return Nav.Play(Game, ShootingRangeGame.EGameType.FreePlay);
                ShootingRangeGame game = Game.ActiveGame;
                Assert.IsType<ShootingRangeGameFreePlay>(game);
                Assert.Equal("100 m", TargetOf(game).TextToShowBelowTarget);
                // Waits two frames before checking that the target's label texture has been made.
                yield return Pad.Frames(2);
                Assert.NotNull(Peek.Field<Microsoft.Xna.Framework.Graphics.Texture2D>(TargetOf(game), "m_TextTexture"));

                // Cancelling the quit box resumes the game; accepting returns to the menu.
                yield return Pad.Press(Pad.Start);
                // Start opens a message box and pauses the game; B cancels it and A accepts it.
                yield return Nav.Active<MessageBoxScreen>(Game);
                Assert.True(game.IsPaused);
                yield return Pad.Press(Pad.B);
                yield return Pad.Until(() => !game.IsPaused, "resume");
                yield return Pad.Press(Pad.Start);
                yield return Nav.Active<MessageBoxScreen>(Game);
                yield return Pad.Press(Pad.A);
                yield return Nav.Active<MainMenuScreen>(Game);
                Assert.Null(Game.ActiveGame);
            }
        }

        /// <summary>
        /// Reads m_Zombies as a plain Array and takes the field "Target" from each element; each
        /// call builds a new array, so comparing an element with an earlier one shows whether a new
        /// wave has replaced it.
        /// </summary>
        static Target[] Zombies(ShootingRangeGame game)
        {
            Array zombies = Peek.Field<Array>(game, "m_Zombies");
            Target[] targets = new Target[zombies.Length];
            for (int i = 0; i < targets.Length; i++)
                targets[i] = Peek.Field<Target>(zombies.GetValue(i), "Target");
            return targets;
        }

        [Fact]
        public void ZombieHeadShotsClearAWaveAndAZombieReachingTheShooterEndsTheGame()
        {
            m_Fixture.Run(Script());
            IEnumerable Script()
            {
                yield return Nav.Play(Game, ShootingRangeGame.EGameType.ZombieHorde);
                ShootingRangeGame game = Game.ActiveGame;
                Target[] wave = Zombies(game);
                Assert.Equal(5, wave.Length);
                float startZ = wave[0].Position.Z;
                yield return Pad.Frames(5);
                // After five frames the first zombie's Z has grown, so the wave walks in toward
                // larger Z.
                Assert.True(wave[0].Position.Z > startZ, "zombies walk in");

                // A hit in the head's box kills; one in the body does not.
                Matrix sway = Peek.Field<Matrix>(wave[0], "m_LocalRotation");
                // The offset is in the zombie's own frame, turned by its m_LocalRotation: y = −0.3
                // lands in the body and, below, y = 0.27 in the head, both 0.06 to the left.
                wave[0].AddBulletImpact(wave[0].Position + Vector3.Transform(new Vector3(-0.06f, -0.3f, 0), sway), 0.005f);
                yield return Pad.Frames(2);
                Assert.True(wave[0].Visible);
                foreach (Target zombie in wave)
                {
                    sway = Peek.Field<Matrix>(zombie, "m_LocalRotation");
                    zombie.AddBulletImpact(zombie.Position + Vector3.Transform(new Vector3(-0.06f, 0.27f, 0), sway), 0.005f);
                }
                // A positive countdown to the next wave shows that the game has counted the wave
                // as cleared.
                yield return Pad.Until(() => Peek.Field<double>(game, "m_NextWaveCountdown") > 0, "countdown");
                Assert.All(wave, zombie => Assert.False(zombie.Visible));
                Assert.Equal(5, Peek.Field<int>(game, "m_ZombiesKilled"));

                yield return Pad.Until(() => Zombies(game)[0] != wave[0], "next wave");
                Target walker = Zombies(game)[0];
                // The second wave has one zombie more than the first: 6.
                Assert.Equal(6, Zombies(game).Length);
                // The offset is built from the walker's own Z, cancelling it and adding −1.5, to
                // bring the first zombie of the new wave up to the shooter; the game must then
                // end.
                walker.MoveTarget(new Vector3(0, 0, -walker.Position.Z - 1.5f), Matrix.Identity);
                yield return Pad.Until(() => game.GameOver, "game over");
                yield return Pad.Press(Pad.Back);
                yield return Nav.Active<MainMenuScreen>(Game);
            }
        }

        [Fact]
        public void PaidGolfAdvancesThroughFiveTargetsAndSavesTheScore()
        {
            m_Fixture.Run(Script());
            IEnumerable Script()
            {
                yield return Nav.MainMenu(Game);
                // Turns off the Guide's private trial flag so the round is played as paid; the
                // finally block puts it back when the script finishes or one of its own lines
                // throws.
                Peek.SetField(typeof(Guide), "s_IsTrialMode", false);
                try
                {
                    yield return Nav.Play(Game, ShootingRangeGame.EGameType.RifleGolf);
                    ShootingRangeGame game = Game.ActiveGame;
                    Assert.IsType<ShootingRangeGameGolf>(game);
                    HashSet<Target> visited = new HashSet<Target>();
                    for (int i = 0; i < 5; i++)
                    {
                        Target target = TargetOf(game);
                        // Each of the five targets must be new, which the HashSet checks.
                        Assert.True(visited.Add(target));
                        Assert.True(target.Visible);
                        // An impact at the target's own position, its centre, lets the game move
                        // on to the next target.
                        target.AddBulletImpact(target.Position, 0.005f);
                        yield return Pad.Until(() => TargetOf(game) != target, "next target");
                    }
                    Assert.True(game.GameOver);

                    List<HighScores.ShootingRangeHighScore> scores;
                    // Scores are looked up by game type, difficulty and player; the saved list
                    // must include one with the rifle used in this round.
                    Assert.True(Game.HighScores.GetHighScores(ShootingRangeGame.EGameType.RifleGolf, game.GameDifficulty, PlayerIndex.One, out scores));
                    Assert.Contains(scores, score => score.RifleUsed == game.ChosenRifle.Name);

                    yield return Pad.Press(Pad.Back);
                    yield return Nav.Setup(Game);
                    // The setup screen reached afresh from the menu reads the saved scores into
                    // its private list.
                    Assert.NotEmpty(Peek.Field<List<HighScores.ShootingRangeHighScore>>(Peek.Top(Game), "highScores"));
                }
                finally
                {
                    Peek.SetField(typeof(Guide), "s_IsTrialMode", true);
                }
            }
        }
    }
}
