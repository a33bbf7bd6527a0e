/*
 * Base for the game's screens: a drawable component that moves through Inactive, Starting,
 * Running, Exiting and Exited, with timed fade transitions drawn as a tinted full-screen overlay.
 * Activate and Deactivate start the transitions, Update counts them down and moves the status on,
 * and AcknowledgeExit returns an exited scene to Inactive. While Running, FadeIn and FadeOut drive
 * the same overlay alpha step by step and call overridable hooks when it reaches either end. Draw
 * paints the overlay and diagnostics after the subclass's own drawing, which subclasses get by
 * calling base.Draw last. Shared services are looked up from Game.Services on every access.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace TelleFen
{
    // Scene is a GameComponent with a running state and a trigger to activate the next scene.
    public abstract class Scene : DrawableGameComponent
    {
        /// <summary>
        /// Per-update alpha change in transitions; 16 steps of 16 take 255 to 0 within
        /// StandardTransitionSteps (after 15 steps 15, the 16th clamps to 0).
        /// </summary>
        protected const int AlphaStep = 16;
        protected const int StandardTransitionSteps = 16;

        public enum SceneStatus {Inactive, Starting, Running, Exiting, Exited};
        public enum TextAlignment {Left, Centre, Right};        

        protected GameWrapper _Owner;
        protected SceneStatus _Status;
        private string _Diagnostic;
        /// <summary>
        /// Overlay opacity: 0 leaves the scene fully visible, 255 covers it completely with the
        /// fader tint.
        /// </summary>
        private int _AlphaLevel;
        private Rectangle _FadeArea;
        private Texture2D _FaderSource;
        private Color _FaderTint;
        /// <summary>
        /// Signed per-update alpha change for manual fades; negative fades in, positive fades out,
        /// 0 means none, and it is applied only while Running.
        /// </summary>
        protected int _ManualFadeStep;

        /// <summary>
        /// Updates left in the current Starting or Exiting transition.
        /// </summary>
        protected int _TransitionStateUpdatesRemaining;
        protected bool _FadesIn;
        protected bool _FadesOut;

        #region Properties
        public SceneStatus Status {get {return _Status;}}        
        /// <summary>
        /// Cast lookups, so the SpriteBatch and InputHandler must be registered as services before
        /// these are used.
        /// </summary>
        public SpriteBatch SpriteRenderer {get {return (SpriteBatch)Game.Services.GetService(typeof(SpriteBatch));}}
        public InputHandler Input {get {return (InputHandler)Game.Services.GetService(typeof(InputHandler));}}
        public Texture2D FaderSource {set {_FaderSource = value;}}
        public Color FaderTint {set {_FaderTint = value;}}
        public bool DisplayDiagnostics {get; set;}
        public SpriteFont Font {get; set;}
        #endregion  

        public Scene(GameWrapper Owner)  : base(Owner)
        {
            _Owner = Owner;
            _AlphaLevel = 0;
            _Status = SceneStatus.Inactive;
            _TransitionStateUpdatesRemaining = 0;

            _FadesIn = false;
            _FadesOut = false;
            _FadeArea = new Rectangle(0,0,Constants.ScreenWidth,Constants.ScreenHeight);

            Font = null;
            DisplayDiagnostics = false;
        }

        public Scene(GameWrapper Owner, bool FadesIn, bool FadesOut) : this(Owner)
        {
            _FadesIn = FadesIn;
            _FadesOut = FadesOut;
        }

        #region Update and Logic functions
        public override void Initialize()
        {
            base.Initialize();
        }

        public virtual void CompleteInitialization()
        {
        }

        /// <summary>
        /// The Starting and Exiting checks run in sequence on the current status, so a transition
        /// completing here changes the status before the Running check below.
        /// </summary>
        public override void Update(GameTime gameTime)
        {
            base.Update(gameTime);

            if(_Status == SceneStatus.Starting)
            {
                if(_FadesIn) _AlphaLevel = Math.Max(0, _AlphaLevel-AlphaStep);
                // Pre-decrement, so with 16 steps activation completes on the 16th update.
                if(--_TransitionStateUpdatesRemaining < 1) CompleteActivation();
            }

            if(_Status == SceneStatus.Exiting)
            {
                if(_FadesOut) _AlphaLevel = Math.Min(255, _AlphaLevel+AlphaStep);
                if(--_TransitionStateUpdatesRemaining < 1) CompleteDeactivation();
            }

            if(_Status == SceneStatus.Running && _ManualFadeStep != 0)
            {          
                // Clamps to 0..255; for example, alpha 250 with step 16 becomes 255 and triggers
                // the fade-out hook.
                _AlphaLevel = Math.Max(Math.Min(_AlphaLevel + _ManualFadeStep, 255),0);
                // Completion is checked only in the direction of travel, so a fade-out that starts
                // at 0 is not reported as a finished fade-in.
                if(((_AlphaLevel < 1) && _ManualFadeStep < 0) || ((_AlphaLevel > 254) && _ManualFadeStep > 0))
                {
                    if(_ManualFadeStep > 0)
                    {
                        HandleFadeOutComplete();
                    }
                    else
                    {
                        HandleFadeInComplete();
                    }
                }
            }
        }
        #endregion

        #region Rendering and Drawing functions
        public override void Draw(GameTime gameTime)
        {
            if(_AlphaLevel > 0) OverlayFader();
            if(DisplayDiagnostics) RenderDiagnostics();

            // Restores opaque blending and default depth testing after the SpriteBatch passes
            // above.
            ResetGraphicsDevice();
            base.Draw(gameTime); // this is pointless. Kept for consistency.
        }

        public virtual void Reset() // use this to prepare anything necessary for a new run of the Scene
        {
        }

        /// <summary>
        /// Reset runs before the scene is enabled, so a new run starts from prepared state.
        /// </summary>
        public virtual void Activate()
        {
            ResetGraphicsDevice();
            Reset();
            Enabled = true;
            Visible = true;

            if(!_FadesIn)
            {
                _AlphaLevel = 0; // a fade out left on the last run must not cover this one
                CompleteActivation();
                return;
            }

            // A fade-in starts fully covered and uncovers over StandardTransitionSteps updates.
            _AlphaLevel = 255;
            _TransitionStateUpdatesRemaining = StandardTransitionSteps;
            _Status = SceneStatus.Starting;
        }

        protected void CompleteActivation()
        {
            _Status = SceneStatus.Running;
        }

        public void Deactivate()
        {
            // A scene without fade-out exits at once only if no transition is counting; otherwise
            // it waits out a full 16-update Exiting period, with alpha unchanged when _FadesOut is
            // false.
            if(!_FadesOut && _TransitionStateUpdatesRemaining < 1)
            {
                CompleteDeactivation();
                return;
            }

            _TransitionStateUpdatesRemaining = StandardTransitionSteps;
            _Status = SceneStatus.Exiting;
        }

        /// <summary>
        /// Stops both updating and drawing; Exited remains until the owner calls AcknowledgeExit.
        /// </summary>
        protected virtual void CompleteDeactivation()
        {
            Enabled = false;
            Visible = false;
            _Status = SceneStatus.Exited;
        }

        public void AcknowledgeExit()
        {
            _Status = SceneStatus.Inactive;
        }

        public void AddDiagnostic(string ToAdd)
        {
            // Lines are appended only while diagnostics are shown and are cleared after each
            // render, so each frame shows only that frame's additions.
            if(DisplayDiagnostics) _Diagnostic += ToAdd + "\n";
        }

        public void AddDiagnostic(string Key, object Value)
        {
            if(DisplayDiagnostics) AddDiagnostic(Key + Value.ToString());
        }

        private void RenderDiagnostics()
        {
            if(DisplayDiagnostics && _Owner.DiagnosticFont != null)
            {
                // Prefixes the scene's type name to the text for this frame.
                _Diagnostic = "Current Scene: "+this.GetType().ToString()+"\n\n"+_Diagnostic;

                SpriteRenderer.Begin(SpriteSortMode.BackToFront, BlendState.AlphaBlend);
                try
                {
                    SpriteRenderer.DrawString(_Owner.DiagnosticFont,"Diagnostics:\n\n "+_Diagnostic,
                        new Vector2(10,10),Color.White,0,Vector2.Zero,0.75f,SpriteEffects.None,0.5f);
                }
                catch(Exception e)
                {
                    // Rethrows with the diagnostic text, message and stack trace combined into the
                    // new message.
                    throw new Exception("["+_Diagnostic+"]\n"+e.Message+"\n"+e.StackTrace);
                }
                SpriteRenderer.End();
                _Diagnostic = "";
            }
        }
        #endregion

        #region fade functionality

        public void FadeIn()
        {
            FadeIn(AlphaStep);
        }

        public void FadeIn(int StepSize)
        {
            _ManualFadeStep = -StepSize; // fading IN is going from 255 to 0, so this should be negative
        }

        public void FadeOut()
        {
            FadeOut(AlphaStep);
        }

        public void FadeOut(int StepSize)
        {
            // Positive steps raise alpha toward 255, covering the scene.
            _ManualFadeStep = StepSize;
        }

        // look to override these to transition out of each without resorting to kludgey handling of "some" and "all" conditions
        public virtual void HandleFadeInComplete()
        {
            _ManualFadeStep = 0;
        }

        public virtual void HandleFadeOutComplete()
        {
            _ManualFadeStep = 0;
        }

        private void OverlayFader()
        {
            if(_FaderSource != null)
            {
                Color FadeBuffer = _FaderTint;
                // Keeps the tint's colour and replaces only its alpha with the current level.
                FadeBuffer.A = (byte)Math.Min(255,Math.Max(0,_AlphaLevel)); // set the alpha based on the current fadestep

                SpriteRenderer.Begin(SpriteSortMode.BackToFront, BlendState.AlphaBlend);
                
                SpriteRenderer.Draw(_FaderSource,_FadeArea,FadeBuffer);
                SpriteRenderer.End();
            }
        }
        #endregion

        #region handy helpers that probably shouldn't be here

        private void ResetGraphicsDevice()
        {
            GraphicsDevice.BlendState = BlendState.Opaque;
            GraphicsDevice.DepthStencilState = DepthStencilState.Default;
        }

        /// <summary>
        /// Hands the named scene to the SceneHandler service; this scene is not deactivated here.
        /// </summary>
        protected void StartExit(string NextSceneName) // this is a convenient way to activate new scenes
        {
            ((SceneHandler)Game.Services.GetService(typeof(SceneHandler))).ActivateScene(NextSceneName);            
        }

        public virtual void HandleTombstone()
        {
        }

        public virtual void HandleFastResume()
        {
        }
        #endregion

        #region Rendering Helpers

        public void RenderText(string ToRender, Vector2 Location, Color Tint, TextAlignment Alignment)
        {
            RenderText(ToRender, Location, Tint, Alignment, 1.0f, 0.5f);
        }
        /// <summary>
        /// Alignment works through the draw origin: Centre shifts it by half the measured width,
        /// Right by the full width. Because the origin is in unscaled text units, alignment holds
        /// at any Scale. Font must be set, and the call must sit inside a SpriteRenderer Begin/End
        /// pair.
        /// </summary>
        public void RenderText(string ToRender, Vector2 Location, Color Tint, TextAlignment Alignment, float Scale, float Depth)
        {
            Vector2 Adjustment = Vector2.Zero;
            if(Alignment == TextAlignment.Centre) Adjustment.X = Font.MeasureString(ToRender).X/2.0f;
            if(Alignment == TextAlignment.Right) Adjustment.X = Font.MeasureString(ToRender).X;

            SpriteRenderer.DrawString(Font,ToRender,Location,Tint,0,Adjustment,Scale,SpriteEffects.None,Depth);            
        }
        #endregion
    }
}
