using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO.IsolatedStorage;
using System.Reflection;
using System.Threading;
using Microsoft.Xna.Framework;
using TelleFen;
using Tellenex.ArcadeCollection;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace GalaxyRaiders.Tests
{
    /// <summary>
    /// Runs one Raiders on a thread of its own (its GL context lives there), a frame at a time on request.
    /// The touch screen and Back button are fed through the game's own stand-ins for them.
    /// </summary>
    public class GameFixture : IDisposable
    {
        /// <summary>
        /// Work queued for the game thread. Only that thread ever touches the Game.
        /// </summary>
        private readonly BlockingCollection<Action> _Work = new BlockingCollection<Action>();
        private readonly Thread _Thread;
        private int _FrameCount;
        public Raiders Game;

        public GameFixture()
        {
            // Selects OpenAL Soft's null backend, so sound opens without an audio device. This
            // must be set before the game is created.
            Environment.SetEnvironmentVariable("ALSOFT_DRIVERS", "null");
            IsolatedStorageFile Store = IsolatedStorageFile.GetUserStoreForApplication();
            // Empties isolated storage so saved games and boards from earlier runs cannot reach
            // these tests.
            foreach (string Name in Store.GetFileNames("*")) Store.DeleteFile(Name);
            // The thread runs queued work until Dispose calls CompleteAdding.
            _Thread = new Thread(() => { foreach (Action Next in _Work.GetConsumingEnumerable()) Next(); });
            _Thread.Start();
            // Start goes through the queue, so the thread has to be running first.
            Start();
        }

        /// <summary>Starts a Raiders and runs it through loading. The arcade web service is not here: its
        /// boards and credits take the code's own offline path.</summary>
        public void Start()
        {
            Do(() =>
            {
                Game = new Raiders();
                // Without a fixed step, idle sleep or vsync, each Tick runs at once instead of
                // waiting on real time.
                Game.IsFixedTimeStep = false;
                Game.InactiveSleepTime = TimeSpan.Zero;
                ((GraphicsDeviceManager)Game.Services.GetService(typeof(IGraphicsDeviceManager))).SynchronizeWithVerticalRetrace = false;
                Game.RunOneFrame();
                // The web-failure flags are set on the game thread before any further frame runs.
                Game.CreditManager.SimulateWebFailure = true;
                foreach (Leaderboard Board in Game.Leaderboards.Values) Board.SimulateWebFailure = true;
            });
            Until(() => Scene != null && !(Scene is LoadingScene) && Scene.Status == Scene.SceneStatus.Running, 600);
        }

        /// <summary>Closes the window, as a player putting the game away.</summary>
        public void Close()
        {
            // OnExiting is not public, so reflection is used to run the same path as closing the
            // window.
            Do(() => typeof(Game).GetMethod("OnExiting", BindingFlags.NonPublic | BindingFlags.Instance)
                .Invoke(Game, new object[] { Game, new ExitingEventArgs() }));
        }

        public T Do<T>(Func<T> Work)
        {
            // A call made from the game thread runs directly. Queuing it there would wait on
            // itself forever.
            if (Thread.CurrentThread == _Thread) return Work();
            T Result = default(T);
            Exception Failure = null;
            using (ManualResetEventSlim Done = new ManualResetEventSlim())
            {
                // Done is set even when the work throws, so the caller never hangs. The failure is
                // rethrown on the caller's thread with the original as the inner exception.
                _Work.Add(() => { try { Result = Work(); } catch (Exception E) { Failure = E; } Done.Set(); });
                Done.Wait();
            }
            if (Failure != null) throw new Exception("On the game thread", Failure);
            return Result;
        }

        public void Do(Action Work) { Do(() => { Work(); return 0; }); }

        // One update; every tenth frame is drawn as well.
        private void Step()
        {
            // SuppressDraw skips Draw for this Tick. Drawing every tenth frame keeps the draw path
            // running while the tests move quickly.
            if (++_FrameCount % 10 != 0) Game.SuppressDraw();
            Game.Tick();
        }

        public void Frames(int Count) { Do(() => { for (int i = 0; i < Count; i++) Step(); }); }

        /// <summary>Runs frames until the condition holds; fails after Limit frames.</summary>
        public void Until(Func<bool> Condition, int Limit)
        {
            // The whole loop runs in one Do, so frames are not handed between threads one at a
            // time.
            Assert.True(Do(() =>
            {
                for (int i = 0; i < Limit; i++)
                {
                    if (Condition()) return true;
                    Step();
                }
                // The condition is checked once more, so a state reached on the last allowed frame
                // still counts.
                return Condition();
            }), "Not reached in " + Limit + " frames");
        }

        public Scene Scene { get { return Do(() => Game.SceneManager.RunningScene); } }
        public GameData CurrentGame { get { return (GameData)Game.Services.GetService(typeof(GameData)); } }
        public Configuration Config { get { return (Configuration)Game.Services.GetService(typeof(Configuration)); } }
        /// <summary>
        /// Reads the manager's private scene table. An unknown name throws KeyNotFoundException.
        /// </summary>
        public T SceneNamed<T>(string Name) where T : Scene { return (T)Get<Dictionary<string, Scene>>(Game.SceneManager, "_Scenes")[Name]; }

        public bool Running<T>() where T : Scene
        {
            Scene Now = Scene;
            // A null scene is not a T, so no scene counts as not running.
            return Now is T && Now.Status == Scene.SceneStatus.Running;
        }

        /// <summary>Activates a scene as the program's scenes do, and waits until it runs.</summary>
        public T Show<T>(string Name) where T : Scene
        {
            Do(() => Game.SceneManager.ActivateScene(Name));
            Until(() => Running<T>(), 200);
            return (T)Scene;
        }

        /// <summary>Starts a game from the title and waits until the ship is in play.</summary>
        public GameplayScene Play()
        {
            if (!Running<TitleScene>()) Show<TitleScene>("TitleScene");
            GameplayScene Play = Show<GameplayScene>("GameplayScene");
            Player Ship = Get<Player>(Play, "_Player");
            Until(() => Ship.State == Player.PlayState.InPlay, 300);
            return Play;
        }

        /// <summary>Touches the screen at a point for a few frames.</summary>
        public void Tap(float X, float Y)
        {
            // The finger is held for 3 frames. The 25 frames after release give the game time to
            // react to the tap.
            Do(() => Game.Touch(true, new Vector2(X, Y)));
            Frames(3);
            Do(() => Game.Touch(false, new Vector2(X, Y)));
            Frames(25);
        }

        public void Back()
        {
            Do(() => Game.PressBack());
            Frames(25);
        }

        public static T Get<T>(object Target, string Name)
        {
            return (T)Field(Target, Name).GetValue(Target);
        }

        public static void Set(object Target, string Name, object Value)
        {
            Field(Target, Name).SetValue(Target, Value);
        }

        private static FieldInfo Field(object Target, string Name)
        {
            // GetField does not return private fields declared on base classes, so each base type
            // is searched in turn.
            for (Type Kind = Target.GetType(); Kind != null; Kind = Kind.BaseType)
            {
                FieldInfo Found = Kind.GetField(Name, BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance);
                if (Found != null) return Found;
            }
            throw new MissingFieldException(Name);
        }

        public void Dispose()
        {
            // The game is disposed on its own thread. Closing the queue then ends the thread's
            // loop so that Join returns.
            Do(() => Game.Dispose());
            _Work.CompleteAdding();
            _Thread.Join();
        }
    }

    /// <summary>
    /// Every class in the "Game" collection shares one GameFixture, and so one game and one game
    /// thread.
    /// </summary>
    [CollectionDefinition("Game")]
    public class GameCollection : ICollectionFixture<GameFixture> { }
}
