#region File Description
//-----------------------------------------------------------------------------
// GameplaySetupScreen.cs
//
// Setup the parameters for the game to be played
//-----------------------------------------------------------------------------
#endregion

#region Using Statements
using System;
using BulletEngine;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.GamerServices;
#endregion
using GameStateManagement;

namespace ShootingRange
{
    /// <summary>
    /// Setup the game
    /// </summary>
    class GameplaySetupScreen : MenuScreen
    {
        /// <summary>
        /// Entries whose text depends on a selection are kept as fields so SetMenuEntryText can
        /// rewrite their Text after each change and OnGametypeSelect can switch the free-play
        /// options on and off.
        /// </summary>
        MenuEntry goMenuEntry;
        MenuEntry gametypeMenuEntry;
        MenuEntry gamedifficultyMenuEntry;
        MenuEntry rifleMenuEntry;
        MenuEntry targetdistMenuEntry;
        MenuEntry targetstyleMenuEntry;
        MenuEntry altitudeMenuEntry;

        /// <summary>
        /// Each setup option is a static array of choices paired with a static current index. List
        /// screens report a chosen index, while the menu text and the Go handler read the array at
        /// that index. Because both are static, the choices persist when the screen is closed and
        /// created again.
        /// </summary>
        static ShootingRangeGame.EGameType[] gameTypes = new ShootingRangeGame.EGameType[]
        {
            ShootingRangeGame.EGameType.TimeAttack,
            ShootingRangeGame.EGameType.ZombieHorde,
            ShootingRangeGame.EGameType.RifleGolf,
            ShootingRangeGame.EGameType.FreePlay
        };

        /// <summary>
        /// Index 0 starts on TimeAttack.
        /// </summary>
        static int currentGameType = 0;

        static ShootingRangeGame.EGameDifficulty[] gameDifficulties = new ShootingRangeGame.EGameDifficulty[]
        {
            ShootingRangeGame.EGameDifficulty.Beginner,
            ShootingRangeGame.EGameDifficulty.Easy,
            ShootingRangeGame.EGameDifficulty.Medium,
            ShootingRangeGame.EGameDifficulty.Hard
        };

        /// <summary>
        /// Index 1 starts on Easy; in trial mode the constructor overrides it.
        /// </summary>
        static int currentGameDifficulty = 1;

        /// <summary>
        /// Entries are the static Rifle property objects themselves, which RifleLocked compares by
        /// reference; rifleSilhouetteTextures is built with the same length and order.
        /// </summary>
        static Rifle.RifleProperties[] rifles = new Rifle.RifleProperties[]
        {
            Rifle.Rifle_AR15_16In,
            Rifle.Rifle_AR15_16In_ACOG,
            Rifle.Rifle_M24_24In,
            Rifle.Rifle_M110_20In,
            Rifle.Rifle_AI_AWSM_27In,
            Rifle.Rifle_AR50_31In,
            Rifle.Rifle_22LR_20In_SubSonic
        };
        static int currentRifle = 0;

        /// <summary>
        /// Distances in metres. TargetdistLocked locks every entry above 1000, so 1500, 2000 and
        /// 2500 are unavailable in trial mode.
        /// </summary>
        static int[] targetDists = new int[]
        {
            25,
            50,
            100,
            200,
            300,
            500,
            600,
            800,
            1000,
            1500,
            2000,
            2500
        };

        /// <summary>
        /// Index 2 starts at 100 m.
        /// </summary>
        static int currentTargetDist = 2;

        static Target.EStyle[] targetStyles = new Target.EStyle[]
        {
            Target.EStyle.Silhouette,
            Target.EStyle.Bullseye,
            Target.EStyle.Grid
        };
        static int currentTargetStyle = 0;

        /// <summary>
        /// Altitudes in metres. AltitudeLocked locks 1500 through 3000 in trial mode.
        /// </summary>
        static int[] altitudes = new int[]
        {
            0,
            500,
            1000,
            1500,
            2000,
            2500,
            3000
        };
        static int currentAltitude = 0;

        /// <summary>
        /// Filled in OnAddScreen with one texture per rifle, or null where a rifle has no
        /// silhouette name. DrawRifleInfo indexes it with the rifle list index, so it has to be
        /// loaded before the rifle list is shown.
        /// </summary>
        static Texture2D[] rifleSilhouetteTextures = null;

        /// <summary>
        /// Constructor for the Game Setup screen
        /// </summary>
        public GameplaySetupScreen()
            : base("Play")
        {

            // Override any menu selections
            if (GameBase.IsTrialMode)
            {
                // The enum's numeric value is used as the index into gameDifficulties, so this
                // lands on Beginner while that value equals Beginner's position in the array. Only
                // the difficulty index is overridden here.
                currentGameDifficulty = (int)ShootingRangeGame.EGameDifficulty.Beginner;
            }
            // Create our menu entries.
            goMenuEntry = new MenuEntry(string.Empty);
            // Texts start empty because SetMenuEntryText fills them from the current indices right
            // after.
            gametypeMenuEntry = new MenuEntry(string.Empty);
            gamedifficultyMenuEntry = new MenuEntry(string.Empty);
            rifleMenuEntry = new MenuEntry(string.Empty);
            targetdistMenuEntry = new MenuEntry(string.Empty);
            targetstyleMenuEntry = new MenuEntry(string.Empty);
            altitudeMenuEntry = new MenuEntry(string.Empty);

            // This also runs UpdateHighScores, which leaves highScores null if ControllingPlayer
            // has no value yet.
            SetMenuEntryText();

            // Back's text never changes, so it needs no field.
            MenuEntry backMenuEntry = new MenuEntry("Back");

            // Hook up menu event handlers.
            goMenuEntry.Selected += GoMenuEntrySelected;
            // Each option handler opens a list screen whose selection callback writes the new
            // index and refreshes the text.
            gametypeMenuEntry.Selected += GametypeMenuEntrySelected;
            gamedifficultyMenuEntry.Selected += GamedifficultyMenuEntrySelected;
            rifleMenuEntry.Selected += RifleMenuEntrySelected;
            targetdistMenuEntry.Selected += TargetdistMenuEntrySelected;
            targetstyleMenuEntry.Selected += TargetstyleMenuEntrySelected;
            altitudeMenuEntry.Selected += AltitudeMenuEntrySelected;
            // Selecting Back is routed into OnCancel, the base screen's cancel handler.
            backMenuEntry.Selected += OnCancel;

            // Add entries to the menu.
            MenuEntries.Add(goMenuEntry);
            // Menu order follows these Add calls, with Go first and Back last.
            MenuEntries.Add(gametypeMenuEntry);
            MenuEntries.Add(gamedifficultyMenuEntry);
            MenuEntries.Add(rifleMenuEntry);
            MenuEntries.Add(targetdistMenuEntry);
            MenuEntries.Add(targetstyleMenuEntry);
            MenuEntries.Add(altitudeMenuEntry);
            MenuEntries.Add(backMenuEntry);

            // Applied through the select callback so the free-play-only entries get the right
            // Enabled state for the remembered game type before the screen is shown.
            OnGametypeSelect(currentGameType);
        }

        /// <summary>
        /// On Add, make sure we have the proper text for the menu.
        /// </summary>
        public override void OnAddScreen()
        {
            // Runs again here, where ScreenManager is available, so text and high scores match the
            // current static selections.
            SetMenuEntryText();

            // Load rifle silhouettes
            rifleSilhouetteTextures = new Texture2D[rifles.Length];
            for (int riflenum = 0; riflenum < rifleSilhouetteTextures.Length; ++riflenum)
            {
                // Rifles without a silhouette name get a null slot, which DrawRifleInfo checks
                // before drawing.
                if (!string.IsNullOrEmpty(rifles[riflenum].SilhouetteTextureName))
                {
                    rifleSilhouetteTextures[riflenum] = ScreenManager.Game.Content.Load<Texture2D>(rifles[riflenum].SilhouetteTextureName);
                }
                else
                {
                    rifleSilhouetteTextures[riflenum] = null;
                }
            }
            base.OnAddScreen();
        }

        /// <summary>
        /// Fills in the latest values for the options screen menu text.
        /// </summary>
        void SetMenuEntryText()
        {
            goMenuEntry.Text = "Go!";
            gametypeMenuEntry.Text = "Game Type: " + gameTypes[currentGameType].ToString();
            gamedifficultyMenuEntry.Text = "Difficulty: " + gameDifficulties[currentGameDifficulty].ToString();
            // RifleDescription takes its argument by ref, so the array element is passed directly.
            rifleMenuEntry.Text = "Rifle: " + RifleDescription(ref rifles[currentRifle]);
            targetdistMenuEntry.Text = "Target Distance (m): " + targetDists[currentTargetDist].ToString();
            targetstyleMenuEntry.Text = "Target Style: " + targetStyles[currentTargetStyle].ToString();
            altitudeMenuEntry.Text = "Altitude (m): " + altitudes[currentAltitude].ToString();
            // Every select callback goes through this method, so a change of game type or
            // difficulty also reloads the matching high-score list.
            UpdateHighScores();
        }

        /// <summary>
        /// GO event handler.
        /// </summary>
        void GoMenuEntrySelected(object sender, PlayerIndexEventArgs e)
        {
            // The game screen receives the value at each current index. This includes target
            // distance, style and altitude while their entries are disabled outside free play.
            LoadingScreen.Load(ScreenManager, true, e.PlayerIndex,
                               new GameplayShootingRangeScreen(gameTypes[currentGameType], gameDifficulties[currentGameDifficulty]
                                    , rifles[currentRifle], targetDists[currentTargetDist], targetStyles[currentTargetStyle]
                                    , altitudes[currentAltitude]));
        }

        /// <summary>
        /// Game Type event handler.
        /// </summary>
        void GametypeMenuEntrySelected(object sender, PlayerIndexEventArgs e)
        {
            // The list screen gets the options array, the current index to highlight, and three
            // delegates: a display string, a lock test and the callback that receives the chosen
            // index.
            ListSelectScreen<ShootingRangeGame.EGameType> theListScreen =
                new ListSelectScreen<ShootingRangeGame.EGameType>("Select Game Type", gameTypes, currentGameType
                    , new ListSelectScreen<ShootingRangeGame.EGameType>.GetStringDescription(GametypeDescription)
                    , new ListSelectScreen<ShootingRangeGame.EGameType>.IsItemLocked(GameTypeLocked)
                    , new ListSelectScreen<ShootingRangeGame.EGameType>.OnItemSelected(OnGametypeSelect));

            // nothing special to do with the screen
            ScreenManager.AddScreen(theListScreen, e.PlayerIndex);
        }

        string GametypeDescription(ref ShootingRangeGame.EGameType gameType)
        {
            return gameType.ToString();
        }

        /// <summary>
        /// In trial mode RifleGolf is the one locked type; every other type stays selectable.
        /// </summary>
        bool GameTypeLocked(ref ShootingRangeGame.EGameType gameType)
        {
            // Lock game types in trial mode
            bool locked = GameBase.IsTrialMode && gameType == ShootingRangeGame.EGameType.RifleGolf;
            return locked;
        }

        /// <summary>
        /// Receives an index into gameTypes, from the list screen or from the constructor.
        /// </summary>
        void OnGametypeSelect(int GameTypeIndex)
        {
            currentGameType = GameTypeIndex;
            SetMenuEntryText();
            // Enable or disable game setup options depending on the game type selected
            bool freeplay = (ShootingRangeGame.EGameType.FreePlay == gameTypes[currentGameType]);
            targetdistMenuEntry.Enabled = freeplay;
            targetstyleMenuEntry.Enabled = freeplay;
            altitudeMenuEntry.Enabled = freeplay;
        }


        /// <summary>
        /// Game Difficulty event handler.
        /// </summary>
        void GamedifficultyMenuEntrySelected(object sender, PlayerIndexEventArgs e)
        {
            ListSelectScreen<ShootingRangeGame.EGameDifficulty> theListScreen =
                new ListSelectScreen<ShootingRangeGame.EGameDifficulty>("Select Game Difficulty", gameDifficulties, currentGameDifficulty
                    , new ListSelectScreen<ShootingRangeGame.EGameDifficulty>.GetStringDescription(gamedifficultyDescription)
                    , new ListSelectScreen<ShootingRangeGame.EGameDifficulty>.IsItemLocked(gamedifficultyLocked)
                    , new ListSelectScreen<ShootingRangeGame.EGameDifficulty>.OnItemSelected(OnGamedifficultySelect));

            // nothing special to do with the screen
            ScreenManager.AddScreen(theListScreen, e.PlayerIndex);
        }

        string gamedifficultyDescription(ref ShootingRangeGame.EGameDifficulty gamedifficulty)
        {
            return gamedifficulty.ToString();
        }

        /// <summary>
        /// Trial mode locks Hard only.
        /// </summary>
        bool gamedifficultyLocked(ref ShootingRangeGame.EGameDifficulty gamedifficulty)
        {
            // Lock difficulties in trial mode
            bool locked = GameBase.IsTrialMode && gamedifficulty == ShootingRangeGame.EGameDifficulty.Hard;
            return locked;
        }

        void OnGamedifficultySelect(int gamedifficultyIndex)
        {
            currentGameDifficulty = gamedifficultyIndex;
            SetMenuEntryText();
        }

        /// <summary>
        /// Rifle event handler.
        /// </summary>
        void RifleMenuEntrySelected(object sender, PlayerIndexEventArgs e)
        {
            // The rifle list adds a fourth delegate, DrawRifleInfo, which draws stats and a
            // silhouette for the highlighted rifle.
            ListSelectScreen<Rifle.RifleProperties> theListScreen =
                new ListSelectScreen<Rifle.RifleProperties>("Select Rifle", rifles, currentRifle
                    , new ListSelectScreen<Rifle.RifleProperties>.GetStringDescription(RifleDescription)
                    , new ListSelectScreen<Rifle.RifleProperties>.IsItemLocked(RifleLocked)
                    , new ListSelectScreen<Rifle.RifleProperties>.OnItemSelected(OnRifleSelect)
                    , new ListSelectScreen<Rifle.RifleProperties>.DrawHighlightedItem(DrawRifleInfo));

            // nothing special to do with the screen
            ScreenManager.AddScreen(theListScreen, e.PlayerIndex);
        }

        /// <summary>
        /// Static because the static DrawRifleInfo also calls it. The result is the rifle name, a
        /// comma, then its reticle style.
        /// </summary>
        private static string RifleDescription(ref Rifle.RifleProperties properties)
        {
            return properties.Name + ", " + properties.ReticleStyle.ToString();
        }

        bool RifleLocked(ref Rifle.RifleProperties properties)
        {
            bool locked = false;
            if (GameBase.IsTrialMode)
            {
                // ReferenceEquals matches only these exact shared Rifle instances, so a separate
                // object with equal values stays unlocked. In trial mode Rifle_AI_AWSM_27In,
                // Rifle_AR50_31In and Rifle_M110_20In are locked.
                if (ReferenceEquals(properties, Rifle.Rifle_AI_AWSM_27In)
                    || ReferenceEquals(properties, Rifle.Rifle_AR50_31In)
                    || ReferenceEquals(properties, Rifle.Rifle_M110_20In))
                    {
                        locked = true;
                    }
            }
            return locked;
        }

        void OnRifleSelect(int rifleIndex)
        {
            currentRifle = rifleIndex;
            SetMenuEntryText();
        }

        /// <summary>
        /// Target Distance event handler.
        /// </summary>
        void TargetdistMenuEntrySelected(object sender, PlayerIndexEventArgs e)
        {
            ListSelectScreen<int> theListScreen =
                new ListSelectScreen<int>("Select Target Distance (m)", targetDists, currentTargetDist
                    , new ListSelectScreen<int>.GetStringDescription(TargetdistDescription)
                    , new ListSelectScreen<int>.IsItemLocked(TargetdistLocked)
                    , new ListSelectScreen<int>.OnItemSelected(OnTargetdistSelect));

            // nothing special to do with the screen
            ScreenManager.AddScreen(theListScreen, e.PlayerIndex);
        }

        string TargetdistDescription(ref int distance)
        {
            return distance.ToString();
        }

        /// <summary>
        /// The test is strictly greater, so 1000 m stays available in trial mode.
        /// </summary>
        bool TargetdistLocked(ref int distance)
        {
            // Lock long distances in trial mode
            bool locked = GameBase.IsTrialMode && distance > 1000;
            return locked;
        }

        void OnTargetdistSelect(int targetdistIndex)
        {
            currentTargetDist = targetdistIndex;
            SetMenuEntryText();
        }


        /// <summary>
        /// Target Style event handler.
        /// </summary>
        void TargetstyleMenuEntrySelected(object sender, PlayerIndexEventArgs e)
        {
            // Target style is the only list built without a lock delegate; null is passed in its
            // place.
            ListSelectScreen<Target.EStyle> theListScreen =
                new ListSelectScreen<Target.EStyle>("Select Target Style", targetStyles, currentTargetStyle
                    , new ListSelectScreen<Target.EStyle>.GetStringDescription(TargetstyleDescription)
                    , null
                    , new ListSelectScreen<Target.EStyle>.OnItemSelected(OnTargetstyleSelect));

            // nothing special to do with the screen
            ScreenManager.AddScreen(theListScreen, e.PlayerIndex);
        }

        string TargetstyleDescription(ref Target.EStyle style)
        {
            return style.ToString();
        }

        void OnTargetstyleSelect(int targetStyleIndex)
        {
            currentTargetStyle = targetStyleIndex;
            SetMenuEntryText();
        }


        /// <summary>
        /// Altitude event handler.
        /// </summary>
        void AltitudeMenuEntrySelected(object sender, PlayerIndexEventArgs e)
        {
            ListSelectScreen<int> theListScreen =
                new ListSelectScreen<int>("Select Altitude (m)", altitudes, currentAltitude
                    , new ListSelectScreen<int>.GetStringDescription(AltitudeDescription)
                    , new ListSelectScreen<int>.IsItemLocked(AltitudeLocked)
                    , new ListSelectScreen<int>.OnItemSelected(OnAltitudeSelect));

            // nothing special to do with the screen
            ScreenManager.AddScreen(theListScreen, e.PlayerIndex);
        }

        string AltitudeDescription(ref int altitude)
        {
            return altitude.ToString();
        }

        /// <summary>
        /// Altitude 1000 stays available; 1500 and above lock in trial mode.
        /// </summary>
        bool AltitudeLocked(ref int altitude)
        {
            // Lock high altitudes in trial mode
            bool locked = GameBase.IsTrialMode && altitude > 1000;
            return locked;
        }

        void OnAltitudeSelect(int AltitudeIndex)
        {
            currentAltitude = AltitudeIndex;
            SetMenuEntryText();
        }


        public override void Draw(DualGameTime gameTime)
        {
            GraphicsDevice graphics = ScreenManager.Game.GraphicsDevice;
            // High scores are drawn in their own sprite batch before base.Draw, so the menu
            // entries drawn by the base screen land over them.
            DrawHighScores(graphics);

            base.Draw(gameTime);
        }

        /// <summary>
        /// Static, so it reads the static texture array rather than instance state. The screen
        /// passed in supplies the sprite batch and the transition alpha.
        /// </summary>
        static void DrawRifleInfo(ref Rifle.RifleProperties rifleProps, int rifleListIndex, MenuScreen screen, GraphicsDevice device)
        {
            if (rifleProps != null)
            {
                Viewport viewport = device.Viewport;
                // X is the middle of the title-safe area. Y works out to a quarter of its Bottom,
                // since Top is added and then subtracted. With Left 64, Width 1152 and Bottom 684,
                // the origin is (640, 171).
                Vector2 textOrigin = new Vector2(viewport.TitleSafeArea.Left + (int)(0.5 * (viewport.TitleSafeArea.Width)), (int)(viewport.TitleSafeArea.Top + (0.25 * (viewport.TitleSafeArea.Bottom)) - viewport.TitleSafeArea.Top));
                SpriteBatch spriteBatch = screen.ScreenManager.SpriteBatch;
                spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.AlphaBlend);
                // Scaling white by TransitionAlpha/255 fades the text with the screen transition;
                // an alpha of 255 gives full white.
                Color theColor = Color.White * (screen.TransitionAlpha / 255f);
                Vector2 origin = textOrigin;
                string theText = "Rifle stats: " + RifleDescription(ref rifleProps);
                Vector2 textsize = GameShell.DrawJustifiedText(theText, origin, GameShell.ETextJustify.LeftTop, theColor, spriteBatch);
                // Text heights are truncated to whole pixels before advancing, which keeps each
                // line on an integer position.
                origin += new Vector2(0, (int)textsize.Y);
                origin.Y += 10; // Padding between lines

                // Diameter is converted from metres to inches with three decimals, and mass is
                // converted to grains. Barrel length and twist are in metres, so times 100 gives
                // centimetres: 0.406 shows as 41 cm. Muzzle velocity is recomputed from the
                // projectile and this barrel length. Accuracy in radians times 100 m gives spread
                // in metres, and times 100 again gives centimetres: 0.0003 rad shows as 3.0 cm.
                string[] details = new string[]
                {
                    "Cartridge: " + rifleProps.Projectile.Name,
                    "Caliber: " + Units.ConvertMToIn(rifleProps.Projectile.Diameter).ToString("F3") + ", " + Units.ConvertGramsToGrains(rifleProps.Projectile.Mass).ToString("F0") + " gr",
                    "Action: " + rifleProps.Action.ToString(),
                    "Magazine: " + rifleProps.MagazineCapacity.ToString() + " rounds",
                    "Barrel: " + (rifleProps.BarrelLength * 100).ToString("F0") + " cm, 1:" + (rifleProps.BarrelTwistDist*100).ToString("F0") + " cm twist",
                    "Muzzle Velocity: " + Rifle.AdjustMuzzleVelocity(rifleProps.Projectile, rifleProps.BarrelLength).ToString("F0") + " m/s",
                    "Accuracy: " + (rifleProps.AccuracyRadians*100*100).ToString("F1") + " cm @ 100m",
                    "Zero Dist: " + rifleProps.ZeroDistance.ToString("F0") + " m",
                    "Effective Range: " + rifleProps.EffectiveRange.ToString("F0") + " m",
                    "Scope Reticle: " + rifleProps.ReticleStyle.ToString()
                };

                if (details != null)
                {
                    foreach (string currText in details)
                    {
                        textsize = GameShell.DrawJustifiedText(currText, origin, GameShell.ETextJustify.LeftTop, theColor, spriteBatch);
                        // Each detail line starts directly below the previous one, offset by that
                        // line's measured height.
                        origin += new Vector2(0, (int)textsize.Y);
                    }
                }

                // Draw silhouette image of rifle above stats
                Texture2D silhImage = rifleSilhouetteTextures[rifleListIndex];
                // The silhouette slot shares the rifle list index. A null slot skips the image,
                // and only the stats are drawn.
                if (silhImage != null)
                {
                    // Offsetting by the image height puts its bottom edge on the text origin, so
                    // the picture sits directly above the stats.
                    Vector2 theposition = textOrigin + new Vector2(0, -silhImage.Height);
                    spriteBatch.Draw(silhImage, theposition, theColor);
                }
                spriteBatch.End();
                
            }// If rifleProps null, we have no info on the rifle
        }

        void DrawHighScores(GraphicsDevice device)
        {
            // Free play doesn't have high scores
            if (gameTypes[currentGameType] != ShootingRangeGame.EGameType.FreePlay)
            {
                Viewport viewport = device.Viewport;
                // Same origin calculation as DrawRifleInfo, held as a Point so every line starts
                // on whole pixels.
                Point textOrigin = new Point(viewport.TitleSafeArea.Left + (int)(0.5 * (viewport.TitleSafeArea.Width)), (int)(viewport.TitleSafeArea.Top + (0.25 * (viewport.TitleSafeArea.Bottom)) - viewport.TitleSafeArea.Top));
                SpriteBatch spriteBatch = ScreenManager.SpriteBatch;
                spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.AlphaBlend);
                Color theColor = Color.White * (TransitionAlpha / 255f);
                Point origin = textOrigin;
                // The header names the current game type and difficulty, the same pair
                // UpdateHighScores used to fetch the list.
                string theText = "Your Top Scores: " + gameTypes[currentGameType].ToString() + " (" + gameDifficulties[currentGameDifficulty].ToString() + ")";
                Vector2 textsize = GameShell.DrawJustifiedText(theText, origin, GameShell.ETextJustify.LeftTop, theColor, spriteBatch);
                origin = new Point(origin.X, origin.Y + (int)textsize.Y);
                origin.Y += 10; // Padding between lines

                // A null list, as left when there is no controlling player, and an empty list both
                // fall through to the None Recorded line, with a trial-mode note added when in
                // trial mode.
                if (highScores != null && highScores.Count > 0)
                {
                    foreach (HighScores.ShootingRangeHighScore currHighScore in highScores)
                    {
                        textsize = GameShell.DrawJustifiedText(currHighScore.ToString(), origin, GameShell.ETextJustify.LeftTop, theColor, spriteBatch);
                        origin = new Point(origin.X, origin.Y + (int)textsize.Y);
                    }
                }
                else
                {
                    string textToDraw = "None Recorded";
                    if (GameBase.IsTrialMode)
                    {
                        textToDraw = "None Recorded (Trial Mode)";
                    }
                    textsize = GameShell.DrawJustifiedText(textToDraw, origin, GameShell.ETextJustify.LeftTop, theColor, spriteBatch);
                    origin = new Point(origin.X, origin.Y + (int)textsize.Y);
                }
                spriteBatch.End();
            }
        }

        void UpdateHighScores()
        {
            // Without a controlling player there is no one to look scores up for, so highScores is
            // cleared.
            if (ControllingPlayer.HasValue)
            {   // Get our game
                GameShell TheGame = GameShell.GetTheGame();
                // Results come back through the out parameter for the current type, difficulty and
                // player, replacing the previous list.
                TheGame.HighScores.GetHighScores(gameTypes[currentGameType], gameDifficulties[currentGameDifficulty], ControllingPlayer.Value, out highScores);
            }
            else
            {
                highScores = null;
            }
        }
        /// <summary>
        /// Written only by UpdateHighScores and read on each draw by DrawHighScores.
        /// </summary>
        List<HighScores.ShootingRangeHighScore> highScores = null;
    }
}
