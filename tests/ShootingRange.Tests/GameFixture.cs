/*
 * Runs one GameShell for all tests on its own thread, as Program.Main does, with a component
 * that plays test scripts frame by frame on the game thread and a virtual SDL game controller
 * as player one's gamepad. The game's saves go to a temporary folder.
 */
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Threading;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using GameStateManagement;
using ShootingRange;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ShootingRange.Tests
{
    /// <summary>
    /// xUnit creates one GameFixture for every class in the "Game" collection and disposes it after
    /// they all finish; with parallelization turned off for the assembly, the tests take turns on
    /// that one game.
    /// </summary>
    [CollectionDefinition("Game")]
    public class GameCollection : ICollectionFixture<GameFixture> { }

    public sealed class GameFixture : IDisposable
    {
        /// <summary>
        /// A new folder per run: the "N" format writes the GUID as 32 hex digits without dashes,
        /// and Dispose deletes the folder.
        /// </summary>
        public readonly string StorageRoot = Path.Combine(Path.GetTempPath(), "shootingrange-tests-" + Guid.NewGuid().ToString("N"));
        /// <summary>
        /// Assigned on the game thread inside the thread's lambda; test threads read it only after
        /// the ready event is set.
        /// </summary>
        public GameShell Game { get; private set; }

        readonly Thread m_Thread;
        /// <summary>
        /// Hands jobs from test threads to the game thread; the Driver takes one job at a time.
        /// </summary>
        readonly BlockingCollection<Job> m_Jobs = new BlockingCollection<Job>();
        /// <summary>
        /// Set on the game thread if creating or running the game throws; the constructor reads it
        /// once ready is set.
        /// </summary>
        Exception m_StartError;

        /// <summary>
        /// One Run call's work: a stack of script enumerators whose top is the one being stepped,
        /// the first exception any of them threw, and an event set when the stack empties.
        /// </summary>
        class Job
        {
            public readonly System.Collections.Generic.Stack<IEnumerator> Scripts = new System.Collections.Generic.Stack<IEnumerator>();
            public Exception Error;
            public readonly ManualResetEventSlim Done = new ManualResetEventSlim();
        }

        public GameFixture()
        {
            // The variable is process-wide and set before the game exists, so the storage stub,
            // which reads it whenever a storage device is selected, puts saves under StorageRoot.
            Environment.SetEnvironmentVariable("XNA_STORAGE_ROOT", StorageRoot);
            ManualResetEventSlim ready = new ManualResetEventSlim();
            // The game is created and run on this thread, and every script runs on it too, so all
            // calls into the game and its graphics device come from one thread.
            m_Thread = new Thread(() =>
            {
                try
                {
                    Game = new GameShell();
                    // Software rendering here is slow: a smaller back buffer without multisampling.
                    GraphicsDeviceManager graphics = (GraphicsDeviceManager)Game.Services.GetService(typeof(IGraphicsDeviceManager));
                    // The handler must be hooked before Run, when the device is created with these
                    // settings.
                    graphics.PreparingDeviceSettings += (sender, e) =>
                    {
                        e.GraphicsDeviceInformation.PresentationParameters.MultiSampleCount = 0;
                        e.GraphicsDeviceInformation.PresentationParameters.BackBufferWidth = 640;
                        e.GraphicsDeviceInformation.PresentationParameters.BackBufferHeight = 360;
                    };
                    // Added before Run so its Update is called every frame from the first.
                    Game.Components.Add(new Driver(this, ready));
                    // Run blocks this thread until the game exits.
                    Game.Run();
                }
                catch (Exception e)
                {
                    // Setting ready here lets the constructor stop waiting at once and rethrow the
                    // start-up error instead of timing out.
                    m_StartError = e;
                    ready.Set();
                }
            });
            m_Thread.Start();
            // Waits up to two minutes for the Driver's third frame or for a start-up error.
            Assert.True(ready.Wait(TimeSpan.FromMinutes(2)), "the game did not start");
            if (m_StartError != null)
                throw m_StartError;
        }

        /// <summary>
        /// Runs a script on the game thread, one step a frame, and rethrows what it throws.
        /// </summary>
        public void Run(IEnumerable script, int timeoutSeconds = 600)
        {
            // The script's enumerator is the job's only stack entry; nested scripts it yields are
            // pushed on top by the Driver.
            Job job = new Job();
            job.Scripts.Push(script.GetEnumerator());
            m_Jobs.Add(job);
            // Blocks the test thread until the job is done, ten minutes by default.
            Assert.True(job.Done.Wait(TimeSpan.FromSeconds(timeoutSeconds)), "the script timed out");
            if (job.Error != null)
                System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(job.Error).Throw();
        }

        public void Dispose()
        {
            // Game.Exit is called from a script so that it runs on the game thread; Run returns
            // after that one step, and the join then waits up to 30 seconds for Run on the game
            // thread to return.
            Run(Exit());
            m_Thread.Join(TimeSpan.FromSeconds(30));
            // Deletes recursively; an IOException, including DirectoryNotFoundException when no
            // save was ever written, is ignored.
            try { Directory.Delete(StorageRoot, true); } catch (IOException) { }
        }

        IEnumerable Exit()
        {
            Game.Exit();
            yield break;
        }

        /// <summary>
        /// Steps the current job's scripts once per frame from the game loop.
        /// </summary>
        class Driver : GameComponent
        {
            readonly GameFixture m_Fixture;
            readonly ManualResetEventSlim m_Ready;
            Job m_Current;
            int m_Frames;

            public Driver(GameFixture fixture, ManualResetEventSlim ready) : base(fixture.Game)
            {
                m_Fixture = fixture;
                m_Ready = ready;
            }

            public override void Update(GameTime gameTime)
            {
                // Signals ready on the third Update, so the game has run a few frames before any
                // test starts; the pad is attached on the game thread just before.
                if (++m_Frames == 3)
                {
                    Pad.Attach();
                    m_Ready.Set();
                }
                // The current job is kept across frames until it finishes; TryTake returns at once
                // when no job is queued.
                if (m_Current == null && !m_Fixture.m_Jobs.TryTake(out m_Current))
                    return;
                // A script yields null to wait a frame, or a script of its own to run first.
                System.Collections.Generic.Stack<IEnumerator> scripts = m_Current.Scripts;
                try
                {
                    // Each pass steps the top enumerator: a finished one is popped and its parent
                    // resumes in the same frame, a yielded IEnumerable is pushed and started in
                    // the same frame, and any other yielded value ends the frame. For example,
                    // Nav.Setup yields MainMenu, which is pushed and stepped at once, and the
                    // frame only ends when Pad.Press yields null.
                    while (scripts.Count > 0)
                    {
                        if (!scripts.Peek().MoveNext())
                            scripts.Pop();
                        else if (scripts.Peek().Current is IEnumerable inner)
                            scripts.Push(inner.GetEnumerator());
                        else
                            break;
                    }
                }
                catch (Exception e)
                {
                    // An exception at any depth ends the whole job: clearing the stack lets the
                    // check below mark it done, and Run rethrows the error on the test thread.
                    m_Current.Error = e;
                    scripts.Clear();
                }
                if (scripts.Count == 0)
                {
                    m_Current.Done.Set();
                    m_Current = null;
                }
            }
        }
    }

    /// <summary>
    /// Player one's gamepad: a virtual SDL game controller in MonoGame's own SDL.
    /// </summary>
    public static class Pad
    {
        /// <summary>
        /// Button indices in SDL's game-controller order (A, B, X, Y, Back, Guide, Start, left
        /// stick, right stick, shoulders, then the four D-pad directions); the trigger axes are 4
        /// and 5 after the two sticks' four axes.
        /// </summary>
        public const int A = 0, B = 1, X = 2, Y = 3, Back = 4, Start = 6, RightStick = 8, LeftShoulder = 9, RightShoulder = 10, DPadUp = 11, DPadDown = 12, DPadLeft = 13, DPadRight = 14;
        public const int LeftTrigger = 4, RightTrigger = 5;

        const string Sdl = "libSDL2-2.0.so.0";
        [DllImport(Sdl)] static extern int SDL_JoystickAttachVirtual(int type, int naxes, int nbuttons, int nhats);
        [DllImport(Sdl)] static extern IntPtr SDL_JoystickOpen(int deviceIndex);
        [DllImport(Sdl)] static extern int SDL_JoystickSetVirtualButton(IntPtr joystick, int button, byte value);
        [DllImport(Sdl)] static extern int SDL_JoystickSetVirtualAxis(IntPtr joystick, int axis, short value);

        static IntPtr s_Joystick;

        internal static void Attach()
        {
            // Type 1 is SDL's game-controller joystick type, with the 6 axes and 15 buttons
            // indexed above; AttachVirtual returns the new device's index, and Open turns it into
            // the handle the setters use, failing the assertion if opening gives a null handle.
            s_Joystick = SDL_JoystickOpen(SDL_JoystickAttachVirtual(1, 6, 15, 0));
            Assert.NotEqual(IntPtr.Zero, s_Joystick);
        }

        public static void Set(int button, bool down) { SDL_JoystickSetVirtualButton(s_Joystick, button, (byte)(down ? 1 : 0)); }

        /// <summary>
        /// Scales −1..1 to SDL's signed 16-bit axis range: 1 gives 32767, −1 gives −32767 and 0.5
        /// gives 16383 after truncation.
        /// </summary>
        public static void Axis(int axis, float value) { SDL_JoystickSetVirtualAxis(s_Joystick, axis, (short)(value * 32767)); }

        /// <summary>
        /// Presses and releases a button, leaving frames for the game to see each.
        /// </summary>
        public static IEnumerable Press(int button)
        {
            // As an iterator, nothing is pressed when Press is called; the button goes down only
            // when the driver first steps it, and it stays down for two frames and up for two.
            Set(button, true);
            yield return null;
            yield return null;
            Set(button, false);
            yield return null;
            yield return null;
        }

        public static IEnumerable Frames(int count)
        {
            // Frames(0) yields nothing and finishes at once, without waiting a frame.
            for (int i = 0; i < count; i++)
                yield return null;
        }

        /// <summary>
        /// Waits frame by frame until the condition holds, failing after two minutes.
        /// </summary>
        public static IEnumerable Until(Func<bool> condition, string what)
        {
            // The clock starts at the first step and measures wall time, not game time; if the
            // condition already holds, no frame is waited, and a timeout fails the job through the
            // assertion.
            System.Diagnostics.Stopwatch waited = System.Diagnostics.Stopwatch.StartNew();
            while (!condition())
            {
                Assert.True(waited.Elapsed < TimeSpan.FromMinutes(2), "timed out waiting until " + what);
                yield return null;
            }
        }
    }

    public static class Peek
    {
        /// <summary>
        /// Walks from the runtime type up through its base types, because GetField does not return
        /// private fields declared on a base class; a name found on no type leaves field null and
        /// throws, and T must match the field's type exactly for value types (double for a double
        /// field).
        /// </summary>
        public static T Field<T>(object target, string name)
        {
            Type type = target.GetType();
            FieldInfo field = null;
            for (; field == null && type != null; type = type.BaseType)
                field = type.GetField(name, BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic);
            return (T)field.GetValue(target);
        }

        public static void SetField(object target, string name, object value)
        {
            // Passing a Type as the target sets a static field on it, and null is then given as
            // the instance.
            Type type = target as Type ?? target.GetType();
            FieldInfo field = null;
            for (; field == null && type != null; type = type.BaseType)
                field = type.GetField(name, BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic);
            field.SetValue(target is Type ? null : target, value);
        }

        public static T Static<T>(Type type, string name)
        {
            // Only finds non-public static fields declared on that type itself, not on its base
            // types.
            return (T)type.GetField(name, BindingFlags.Static | BindingFlags.NonPublic).GetValue(null);
        }

        public static ScreenManager Screens(GameShell game) { return Field<ScreenManager>(game, "m_ScreenManager"); }

        public static GameScreen Top(GameShell game)
        {
            GameScreen[] screens = Screens(game).GetScreens();
            // Treats the last screen in the array as the one on top; an empty screen list makes
            // the index −1 and throws.
            return screens[screens.Length - 1];
        }
    }
}

namespace ShootingRange.Tests
{
    public static class Nav
    {
        /// <summary>
        /// Gets to a new, active main menu from wherever the game is.
        /// </summary>
        public static IEnumerable MainMenu(GameShell game)
        {
            // The title screen is left with Start; from anywhere else the game returns to the menu
            // directly.
            if (Peek.Top(game) is TitleScreen)
                yield return Pad.Press(Pad.Start);
            else
                game.ReturnToMenu(PlayerIndex.One);
            // Waits for the menu to be active, not merely on top, so that input is not sent while
            // it is still transitioning in.
            yield return Pad.Until(() => Peek.Top(game) is MainMenuScreen && Peek.Top(game).ScreenState == ScreenState.Active, "main menu");
        }

        public static IEnumerable Active<T>(GameShell game) where T : GameScreen
        {
            yield return Pad.Until(() => Peek.Top(game) is T && Peek.Top(game).ScreenState == ScreenState.Active, typeof(T).Name);
        }

        /// <summary>
        /// From the main menu, opens the setup screen.
        /// </summary>
        public static IEnumerable Setup(GameShell game)
        {
            yield return MainMenu(game);
            yield return Pad.Press(Pad.A);
            yield return Active<GameplaySetupScreen>(game);
        }

        /// <summary>
        /// On the setup screen, opens the list of the entry'th entry and picks its item'th item,
        /// then goes back up to Go!. currentField names the setup screen's index of that choice.
        /// </summary>
        public static IEnumerable Choose(GameShell game, int entry, string currentField, int item)
        {
            // Moves down entry rows, then opens that row's list.
            for (int i = 0; i < entry; i++)
                yield return Pad.Press(Pad.DPadDown);
            yield return Pad.Press(Pad.A);
            // Matches by name prefix, so a generic type whose Name ends in a backtick and arity
            // also matches.
            yield return Pad.Until(() => Peek.Top(game).GetType().Name.StartsWith("ListSelectScreen") && Peek.Top(game).ScreenState == ScreenState.Active, "list");
            int count = Peek.Field<System.Collections.Generic.List<MenuEntry>>(Peek.Top(game), "menuEntries").Count;
            int current = Peek.Static<int>(typeof(GameplaySetupScreen), currentField);
            // Presses down (item − current + count) % count times, relying on the list wrapping:
            // with count 4, current 3 and item 1 that is (1 − 3 + 4) % 4 = 2 presses, 3 → 0 → 1;
            // adding count keeps the left side non-negative when item is below current.
            for (int i = 0; i < (item - current + count) % count; i++)
                yield return Pad.Press(Pad.DPadDown);
            yield return Pad.Press(Pad.A);
            yield return Active<GameplaySetupScreen>(game);
            for (int i = 0; i < entry; i++)
                yield return Pad.Press(Pad.DPadUp);
        }

        /// <summary>
        /// From the main menu, starts a game of the given type with the setup screen's other choices.
        /// </summary>
        public static IEnumerable Play(GameShell game, ShootingRangeGame.EGameType gameType)
        {
            yield return Setup(game);
            // Maps each EGameType value, by its number, to the position of that game type in the
            // setup screen's list; row 1 of the setup screen holds the game type.
            int[] listIndexes = { 3, 0, -1, 2, 1 };
            yield return Choose(game, 1, "currentGameType", listIndexes[(int)gameType]);
            // Presses A on Go!, where Choose left the cursor.
            yield return Pad.Press(Pad.A);
            yield return Pad.Until(() => game.ActiveGame != null && Peek.Top(game).ScreenState == ScreenState.Active, "the game");
            // A briefing screen, shown for some game types, is dismissed before play.
            if (Peek.Top(game) is GameplayBriefingScreen)
                yield return Pad.Press(Pad.A);
            yield return Pad.Until(() => Peek.Top(game) is GameplayShootingRangeScreen && !game.ActiveGame.IsPaused, "play");
        }

        /// <summary>
        /// Aims through the scope and pulls the trigger slowly until the rifle fires.
        /// </summary>
        public static IEnumerable AimAndFire(GameShell game)
        {
            if (game.ActiveGame.ViewMode != ShootingRangeGame.EViewMode.Rifle)
                yield return Pad.Press(Pad.LeftShoulder);
            Assert.Equal(ShootingRangeGame.EViewMode.Rifle, game.ActiveGame.ViewMode);
            Rifle rifle = Peek.Field<Rifle>(game.ActiveGame, "m_Rifle");
            // Firing is detected by FiredProjectile changing to a new projectile.
            Projectile before = rifle.FiredProjectile;
            for (int frame = 0; rifle.FiredProjectile == before; frame++)
            {
                Assert.True(frame < 120, "the rifle did not fire");
                // Raises the trigger by 0.05 a frame, reaching 1 at frame 20 and failing after 120
                // frames; by the mapping noted below, an axis value of 0 is already about half a
                // pull.
                Pad.Axis(Pad.RightTrigger, System.Math.Min(1, frame * 0.05f));
                yield return null;
            }
            // SDL maps the trigger's whole axis range onto 0..1: the lowest value releases it.
            Pad.Axis(Pad.RightTrigger, -1);
            // The shot is complete once the fired projectile is disabled.
            yield return Pad.Until(() => !rifle.FiredProjectile.Enabled, "the bullet to land");
        }
    }
}
