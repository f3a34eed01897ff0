using System.Collections;
using System.IO;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using BulletEngine;
using GameStateManagement;
using Xunit;

namespace ShootingRange.Tests
{
    [Collection("Game")]
    public class MenuTests
    {
        readonly GameFixture m_Fixture;
        public MenuTests(GameFixture fixture) { m_Fixture = fixture; }

        [Fact]
        public void StartOnTitleSignsInSelectsStorageAndOpensMainMenu()
        {
            m_Fixture.Run(Script());
            IEnumerable Script()
            {
                GameShell game = m_Fixture.Game;
                yield return Pad.Until(() => Peek.Top(game) is TitleScreen || Peek.Top(game) is MainMenuScreen, "title");
                if (Peek.Top(game) is TitleScreen)
                {
                    Assert.IsType<BackgroundScreen>(Peek.Screens(game).GetScreens()[0]);
                    yield return Pad.Press(Pad.Start);
                }
                yield return Pad.Until(() => Peek.Top(game) is MainMenuScreen && Peek.Top(game).ScreenState == ScreenState.Active, "main menu");
                Assert.Equal(System.Environment.UserName, Gamer.SignedInGamers[PlayerIndex.One].Gamertag);
                Assert.NotNull(game.GetPlayerData(PlayerIndex.One).StorageDevicePlayer);
            }
        }
    }
}
