/*
 * UI tests that drive the running game through scripted pad presses and then check screen state,
 * menu entry text, lock and enable flags, and the settings saved to disk. Each test builds an
 * iterator of steps and hands it to the shared fixture's Run. Steps are presses, waits and
 * navigation helpers, and assertions sit between the yields. Private screen fields are read by
 * name through Peek, so renaming those fields breaks these tests.
 */
using System.Collections;
using System.Collections.Generic;
using System.IO;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using BulletEngine;
using GameStateManagement;
using Xunit;

namespace ShootingRange.Tests
{
    /// <summary>
    /// The "Game" collection shares one GameFixture across test classes, so menu position, options
    /// and setup choices left by one test are still there for the next.
    /// </summary>
    [Collection("Game")]
    public class MenuTests
    {
        readonly GameFixture m_Fixture;
        public MenuTests(GameFixture fixture) { m_Fixture = fixture; }

        GameShell Game { get { return m_Fixture.Game; } }

        /// <summary>
        /// Reads the screen's private menuEntries list by field name; the list that comes back is
        /// the screen's own, so later reads show later changes.
        /// </summary>
        static List<MenuEntry> Entries(GameScreen screen) { return Peek.Field<List<MenuEntry>>(screen, "menuEntries"); }

        [Fact]
        public void StartOnTitleSignsInSelectsStorageAndOpensMainMenu()
        {
            m_Fixture.Run(Script());
            IEnumerable Script()
            {
                // The game may already be past the title screen if an earlier test in the
                // collection ran first, so either screen counts as a start.
                yield return Pad.Until(() => Peek.Top(Game) is TitleScreen || Peek.Top(Game) is MainMenuScreen, "title");
                // The background screen must sit at index 0 of the stack, below the title.
                if (Peek.Top(Game) is TitleScreen)
                    Assert.IsType<BackgroundScreen>(Peek.Screens(Game).GetScreens()[0]);
                yield return Nav.MainMenu(Game);
                // The signed-in gamertag is expected to be the operating system user name.
                Assert.Equal(System.Environment.UserName, Gamer.SignedInGamers[PlayerIndex.One].Gamertag);
                Assert.NotNull(Game.GetPlayerData(PlayerIndex.One).StorageDevicePlayer);
                // Buy Game is entry 4 of the main menu; MainMenuEntriesOpenTheirScreensAndReturn
                // relies on the same order.
                Assert.Equal("Buy Game", Entries(Peek.Top(Game))[4].Text);
            }
        }

        [Fact]
        public void OptionsAreSavedOnLeavingAndReadAgainAfterARestart()
        {
            m_Fixture.Run(Script());
            IEnumerable Script()
            {
                // The settings file lives under the fixture's storage root, in a folder for player
                // One and then the title name.
                string settingsFile = Path.Combine(m_Fixture.StorageRoot, "One", Game.TitleName, "BulletEngineSettings.xml");
                // Each A press on the first options entry toggles handedness, so the first pass
                // expects left-handed and the second sets it back to right-handed.
                foreach (bool leftHanded in new[] { true, false })
                {
                    yield return Nav.MainMenu(Game);
                    yield return Pad.Press(Pad.DPadDown);
                    yield return Pad.Press(Pad.A);
                    yield return Nav.Active<OptionsMenuScreen>(Game);
                    yield return Pad.Press(Pad.A);
                    GameScreen options = Peek.Top(Game);
                    Assert.Equal("Controls: " + (leftHanded ? "LeftHanded" : "RightHanded"), Entries(options)[0].Text);
                    // The control map's left trigger label follows the handedness: "Fire /
                    // Trigger" when left-handed, "Zoom" otherwise.
                    Assert.Equal(leftHanded ? "Fire / Trigger" : "Zoom", Peek.Field<ControlMapDisplay>(options, "controlMap").LeftTrigger);
                    yield return Pad.Press(Pad.B);
                    yield return Nav.Active<MainMenuScreen>(Game);

                    // Leaving options with B must already have written the new value to disk, as
                    // lowercase true or false inside a LeftHanded element.
                    Assert.Contains("<LeftHanded>" + leftHanded.ToString().ToLower() + "</LeftHanded>", File.ReadAllText(settingsFile));
                    // A fresh GamePlayerData for the same player stands in for a restart; it must
                    // read the file back once storage is selected.
                    GamePlayerData restarted = new GamePlayerData(Game, PlayerIndex.One);
                    restarted.WaitForSelectStorageDevice();
                    Assert.Equal(leftHanded, restarted.GlobalSettings.LeftHanded);
                }
            }
        }

        [Fact]
        public void MainMenuEntriesOpenTheirScreensAndReturn()
        {
            m_Fixture.Run(Script());
            IEnumerable Script()
            {
                // How to Play turns its four pages with up and down, and leaves on cancel.
                yield return Nav.MainMenu(Game);
                yield return Pad.Press(Pad.DPadDown);
                yield return Pad.Press(Pad.DPadDown);
                yield return Pad.Press(Pad.A);
                yield return Nav.Active<HowToPlayScreen>(Game);
                // Five presses against four pages check that the page index stops at its last
                // value, 3, instead of going past it or wrapping.
                for (int i = 0; i < 5; i++)
                    yield return Pad.Press(Pad.DPadDown);
                Assert.Equal(3, Peek.Field<int>(Peek.Top(Game), "m_CurrentScreen"));
                yield return Pad.Press(Pad.DPadUp);
                Assert.Equal(2, Peek.Field<int>(Peek.Top(Game), "m_CurrentScreen"));
                yield return Pad.Press(Pad.B);
                yield return Nav.Active<MainMenuScreen>(Game);

                // The main menu keeps its selection when a screen closes, so one more Down moves
                // from How to Play to Credits.
                yield return Pad.Press(Pad.DPadDown);
                yield return Pad.Press(Pad.A);
                yield return Nav.Active<CreditsMenuScreen>(Game);
                yield return Pad.Press(Pad.B);
                yield return Nav.Active<MainMenuScreen>(Game);

                // Buy Game: the local profile can't purchase.
                yield return Pad.Press(Pad.DPadDown);
                // The fixture's local profile is not a LIVE profile, so Buy Game shows this
                // refusal instead of a purchase.
                yield return Pad.Press(Pad.A);
                yield return Nav.Active<MessageBoxScreen>(Game);
                Assert.Equal("Only LIVE profiles can purchase content", Peek.Field<string>(Peek.Top(Game), "message"));
                yield return Pad.Press(Pad.A);
                yield return Nav.Active<MainMenuScreen>(Game);

                // Exit asks first; cancelling keeps the game.
                yield return Pad.Press(Pad.DPadDown);
                yield return Pad.Press(Pad.A);
                yield return Nav.Active<MessageBoxScreen>(Game);
                Assert.Equal("Exit?", Peek.Field<string>(Peek.Top(Game), "message"));
                yield return Pad.Press(Pad.B);
                yield return Nav.Active<MainMenuScreen>(Game);
            }
        }

        [Fact]
        public void SetupScreenKeepsTrialLocksAndEnablesRangeChoicesForFreePlayOnly()
        {
            m_Fixture.Run(Script());
            IEnumerable Script()
            {
                yield return Nav.Setup(Game);
                yield return Nav.Choose(Game, 1, "currentGameType", 0);
                // The setup list is fetched once and checked again after later choices, so it
                // relies on entries being updated in place.
                List<MenuEntry> setup = Entries(Peek.Top(Game));
                Assert.Equal("Game Type: TimeAttack", setup[1].Text);
                // With TimeAttack chosen, setup entries 4, 5 and 6 must all be disabled.
                Assert.False(setup[4].Enabled || setup[5].Enabled || setup[6].Enabled);

                // Golf is locked: choosing it leaves the list open and the choice unchanged.
                yield return Pad.Press(Pad.DPadDown);
                yield return Pad.Press(Pad.A);
                yield return Pad.Press(Pad.DPadDown);
                yield return Pad.Press(Pad.DPadDown);
                GameScreen list = Peek.Top(Game);
                Assert.True(Entries(list)[2].Locked);
                yield return Pad.Press(Pad.A);
                // Pressing A on a locked entry must not close the list or push a new screen.
                Assert.Same(list, Peek.Top(Game));
                yield return Pad.Press(Pad.B);
                yield return Nav.Active<GameplaySetupScreen>(Game);
                yield return Pad.Press(Pad.DPadUp);
                Assert.Equal("Game Type: TimeAttack", setup[1].Text);

                yield return Nav.Choose(Game, 2, "currentGameDifficulty", 0);
                yield return Pad.Press(Pad.DPadDown);
                yield return Pad.Press(Pad.DPadDown);
                yield return Pad.Press(Pad.A);
                // Matched by a type name prefix rather than by type, so a generic
                // ListSelectScreen, whose Name carries an arity suffix, also counts.
                yield return Pad.Until(() => Peek.Top(Game).GetType().Name.StartsWith("ListSelectScreen"), "difficulty list");
                Assert.True(Entries(Peek.Top(Game))[3].Locked);
                yield return Pad.Press(Pad.B);
                yield return Nav.Active<GameplaySetupScreen>(Game);
                yield return Pad.Press(Pad.DPadDown);
                yield return Pad.Press(Pad.A);
                yield return Pad.Until(() => Peek.Top(Game).GetType().Name.StartsWith("ListSelectScreen"), "rifle list");
                List<MenuEntry> rifles = Entries(Peek.Top(Game));
                // In the rifle list, only entries 3, 4 and 5 of the first seven are locked.
                Assert.Equal(new[] { false, false, false, true, true, true, false }, rifles.GetRange(0, 7).ConvertAll(entry => entry.Locked));
                Assert.NotNull(Peek.Field<object>(Peek.Top(Game), "m_ItemHighlightDrawFunc"));
                yield return Pad.Press(Pad.B);
                yield return Nav.Active<GameplaySetupScreen>(Game);
                yield return Pad.Press(Pad.DPadUp);
                yield return Pad.Press(Pad.DPadUp);
                yield return Pad.Press(Pad.DPadUp);

                // Game type value 3 is the free-play case named in the test, and it enables all
                // three range entries.
                yield return Nav.Choose(Game, 1, "currentGameType", 3);
                Assert.True(setup[4].Enabled && setup[5].Enabled && setup[6].Enabled);
                // Sets the game type back to 0, the value chosen at the start, so tests that
                // follow find TimeAttack.
                yield return Nav.Choose(Game, 1, "currentGameType", 0);
            }
        }
    }
}
