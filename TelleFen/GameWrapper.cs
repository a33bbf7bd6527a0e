using System;
using System.Reflection;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Input.Touch;
using Microsoft.Xna.Framework.Media;

namespace TelleFen
{
    /// <summary>
    /// The game the scenes run on: the phone's screen and update rate, and the services the scenes fetch.
    /// </summary>
    public class GameWrapper : Game
    {
        #region Attributes ====================================================
        private GraphicsDeviceManager _Graphics;
        /// <summary>
        /// Set when the game is deactivated or exits. OnActivated only asks the running scene to
        /// fast-resume when this is set, so the first activation at start-up resumes nothing.
        /// </summary>
        private bool _PutAway;

        // The phone's touch screen and Back button, as this machine has them
        private static readonly MethodInfo _AddTouchEvent = typeof(TouchPanel).GetMethod("AddEvent", BindingFlags.NonPublic | BindingFlags.Static,
            null, new Type[] { typeof(int), typeof(TouchLocationState), typeof(Vector2), typeof(bool) }, null);
        /// <summary>
        /// Whether the last event sent to the touch panel left the screen touched. It decides
        /// whether the next event is Pressed, Moved or Released.
        /// </summary>
        private bool _TouchDown;
        private bool _MouseWasDown;
        /// <summary>
        /// Set by PressBack at any time and moved into BackTapped at the next update.
        /// </summary>
        private bool _BackPending;
        private bool _EscapeWasDown;
        #endregion

        #region Properties ====================================================
        public SpriteFont DiagnosticFont { get; set; }
        public string StartingSceneName { get; set; }
        public SceneHandler SceneManager { get; private set; }

        /// <summary>
        /// True for the one update that follows a press of the Back button.
        /// </summary>
        public bool BackTapped { get; private set; }
        #endregion

        #region Setup Methods =================================================
        /// <summary>
        /// Prepare the phone's screen, update rate and the scene and input services.
        /// </summary>
        /// <param name="Orientation">The orientation the screen is held in.</param>
        public GameWrapper(DisplayOrientation Orientation)
        {
            _Graphics = new GraphicsDeviceManager(this);
            _Graphics.PreferredBackBufferWidth = Constants.ScreenWidth;
            _Graphics.PreferredBackBufferHeight = Constants.ScreenHeight;
            _Graphics.SupportedOrientations = Orientation;
            // This must be a floating-point division, because 1 / 30 in integers is 0. It gives a
            // fixed step of about 33.3 ms, or 30 updates a second.
            TargetElapsedTime = TimeSpan.FromSeconds(1 / 30.0);
            Content.RootDirectory = "Content";

            InputHandler Input = new InputHandler(this);
            SceneManager = new SceneHandler(this);
            // Registered so scenes and other components can fetch them from Services by type.
            Services.AddService(typeof(InputHandler), Input);
            Services.AddService(typeof(SceneHandler), SceneManager);
            Components.Add(Input);
            Components.Add(SceneManager);
        }

        /// <summary>
        /// Prepare drawing and read the lists of textures, sound effects and music to load.
        /// </summary>
        public void PreInitialize(string TexturesList, string SoundEffectsList, string MusicList)
        {
            // Needs a created graphics device.
            Services.AddService(typeof(SpriteBatch), new SpriteBatch(GraphicsDevice));
            TextureHandler.Initialise(this, TexturesList);
            AudioHandler.Initialise(this, SoundEffectsList, MusicList);

            // When other music is already playing, the player chooses what to do, and
            // AudioHandler.HandleAlreadyPlaying receives the answer.
            if (!MediaPlayer.GameHasControl)
                Utility.MsgBoxError("Music", "Music is already playing.", AudioHandler.HandleAlreadyPlaying, "Stop Music", "Keep Music", "Exit Game");
        }

        /// <summary>
        /// Complete the game's initialisation and run the first scene.
        /// </summary>
        /// <param name="FirstScene">The name of the scene to start with.</param>
        /// <param name="FullScreen">Whether the game takes the whole screen.</param>
        public void Initialize(string FirstScene, bool FullScreen)
        {
            _Graphics.IsFullScreen = FullScreen;
            // The full-screen choice is applied before base.Initialize, which initialises the
            // components and loads content.
            _Graphics.ApplyChanges();
            base.Initialize();
            // Comes after base.Initialize so the scene handler is initialised before its first
            // scene starts.
            SceneManager.ActivateScene(FirstScene);
        }
        #endregion

        #region Update and Drawing ============================================
        protected override void Update(GameTime gameTime)
        {
            // The left mouse button stands in for the touch screen, Escape for the Back button
            MouseState Pointer = Mouse.GetState();
            bool Pressed = Pointer.LeftButton == ButtonState.Pressed;
            // Also runs on the first update after the button comes up, so the touch panel gets its
            // Released event.
            if (Pressed || _MouseWasDown) Touch(Pressed, new Vector2(Pointer.X, Pointer.Y));
            _MouseWasDown = Pressed;

            bool EscapeDown = Keyboard.GetState().IsKeyDown(Keys.Escape);
            // Only the moment Escape goes down counts, so holding it doesn't press Back again.
            if (EscapeDown && !_EscapeWasDown) PressBack();
            _EscapeWasDown = EscapeDown;

            // Copied before base.Update so components see it during this update, and cleared so it
            // lasts only that update. An Escape press in this same update is already included.
            BackTapped = _BackPending;
            _BackPending = false;

            base.Update(gameTime);
        }

        protected override void Draw(GameTime gameTime)
        {
            GraphicsDevice.Clear(Color.Black);
            base.Draw(gameTime);
        }
        #endregion

        #region The Phone's Input =============================================
        /// <summary>
        /// Touch the screen at a location, move the touch there, or lift it.
        /// </summary>
        /// <param name="Pressed">Whether the screen is touched.</param>
        /// <param name="Location">Where the screen is touched.</param>
        public void Touch(bool Pressed, Vector2 Location)
        {
            // With no touch down the state is Pressed. A held touch gives Moved while still
            // pressed and Released once lifted.
            TouchLocationState State = !_TouchDown ? TouchLocationState.Pressed : (Pressed ? TouchLocationState.Moved : TouchLocationState.Released);
            // Nothing is sent while the screen stays untouched. Touch id 1 is always used, so only
            // one touch is ever simulated.
            if (Pressed || _TouchDown) _AddTouchEvent.Invoke(null, new object[] { 1, State, Location, false });
            _TouchDown = Pressed;
        }

        /// <summary>
        /// Press the Back button once; it is read during the next update.
        /// </summary>
        public void PressBack()
        {
            _BackPending = true;
        }
        #endregion

        #region Putting Away ==================================================
        protected override void OnDeactivated(object sender, EventArgs args)
        {
            // The running scene saves its state before the game loses focus.
            PutAway();
            base.OnDeactivated(sender, args);
        }

        protected override void OnActivated(object sender, EventArgs args)
        {
            if (_PutAway && SceneManager.RunningScene != null) SceneManager.RunningScene.HandleFastResume();
            _PutAway = false;
            base.OnActivated(sender, args);
        }

        protected override void OnExiting(object sender, ExitingEventArgs args)
        {
            // Exiting puts the scene away just as deactivation does.
            PutAway();
            base.OnExiting(sender, args);
        }

        private void PutAway()
        {
            if (SceneManager.RunningScene != null) SceneManager.RunningScene.HandleTombstone();
            _PutAway = true;
        }
        #endregion
    }
}
