/*
 * Turns touch and keyboard input into a horizontal move offset and a one-shot fire signal, and
 * draws the on-screen stick and fire button. Reset places the move and shoot zones from the
 * configured control method, and it must run again whenever that method changes. Update reads up
 * to two touches plus the Z, X and period keys on each frame. MoveOffset and
 * ShootButtonJustPressed then report the result, with MoveOffset reading tilt data instead in
 * accelerometer mode.
 */
using System;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;

using TelleFen;

namespace GalaxyRaiders
{
    public class Controller
    {
        #region Fields and Constants

        #region Constants

        private const int RenderLayer = 4;


        /// <summary>
        /// Zones sit this far inside their border textures, and Draw places the borders this far
        /// outside the zones.
        /// </summary>
        private const float ButtonInset = 2.0f;

        private const int BottomMargin = 48;

        public enum Method
        {
            RightHandVirtualStick   = 0,
            LeftHandVirtualStick    = 1,
            Accelerometer           = 2,
        }

        /// <summary>
        /// Configuration's default sensitivity of 50 lies between these bounds.
        /// </summary>
        public const float MinimumTiltSensitivity   = 30;
        public const float MaximumTiltSensitivity   = 70;
        public const float MinimumMoveSensitivity   = 3;
        public const float TiltSensitivityStep      = 5;

        /// <summary>
        /// A tilt X at or beyond MinimumMoveSensitivity is multiplied by this, so a tilt of 4.5
        /// gives a move offset of 45.
        /// </summary>
        public const float TiltToZoneTranslationValue = 10.0f;

        #endregion

        private RaidersSceneBase _Owner;

        #region Virtual Screen Controls

        private Rectangle _MoveZone;

        private Rectangle _ShootZone;

        /// <summary>
        /// Records whether shoot input was held on the previous update. It drives edge detection in
        /// Update and the pressed look in Draw.
        /// </summary>
        private bool _ShootButtonWasPressed;

        /// <summary>
        /// True only on the first update of a press, so holding fire yields a single shot signal.
        /// </summary>
        private bool _ShootButtonIsPressed;

        private Vector2 _MoveButtonTopMiddle;

        private Vector2 _ShootButtonTopLeft;

        #endregion
        #endregion
        #region Initialization

        public Controller(RaidersSceneBase Owner)
        {
            _Owner = Owner;
        }

        public void Initialize()
        {
            Reset();
        }

        #endregion
        #region Core Logic

        public void Update()
        {
           bool SomewhereInShootZone = false;

            // Circle coordinates are based on verticle middle of circle, so middle of
            // click zone in X axis is needed to set position accurately.
            _MoveButtonTopMiddle.X = _MoveZone.X + (_MoveZone.Width / 2.0f);
 
            // Because X is reset to the zone centre first, the button springs back whenever no
            // touch is in the move zone, and MoveOffset then reads 0. Only touch slots 0 and 1 are
            // polled, and a slot reporting X of negative infinity is skipped.
            for (int i = 0; i < 2; i++)
            {
                if (_Owner.Input.TouchLocation(i).X != float.NegativeInfinity)
                {
                    if (_MoveZone.Contains((int)_Owner.Input.TouchLocation(i).X, (int)_Owner.Input.TouchLocation(i).Y))
                    {
                        // Clamping keeps the whole button inside the zone, at least half a button
                        // width from each edge. If both touches fall in the zone, the second one
                        // wins.
                        _MoveButtonTopMiddle.X = MathHelper.Clamp(_Owner.Input.TouchLocation(i).X,
                            _MoveZone.X + (TextureHandler.Textures["Button"].Bounds.Width / 2.0f),
                            _MoveZone.X + _MoveZone.Width - (TextureHandler.Textures["Button"].Bounds.Width / 2.0f));
                    }

                    // Any touch in the shoot zone counts, whether or not it also moved the stick.
                    // In accelerometer mode the shoot zone is the whole screen, so any touch
                    // fires.
                    SomewhereInShootZone |= _ShootZone.Contains((int)_Owner.Input.TouchLocation(i).X, (int)_Owner.Input.TouchLocation(i).Y);
                }
            }

            KeyboardState KeyState = Keyboard.GetState();

            // Z key moves left
            if (KeyState.IsKeyDown(Keys.Z))
            { _MoveButtonTopMiddle.X = _MoveZone.X + (TextureHandler.Textures["Button"].Bounds.Width / 2.0f); }
           
            // X key moves right
            if (KeyState.IsKeyDown(Keys.X))
            { _MoveButtonTopMiddle.X = _MoveZone.X + _MoveZone.Width - (TextureHandler.Textures["Button"].Bounds.Width / 2.0f); }
            
            // Period key for shoot
            SomewhereInShootZone |= KeyState.IsKeyDown(Keys.OemPeriod);

            // Trace: on the first update held, both flags become true. On the next update still
            // held, the else branch keeps Was true but clears Is. Releasing clears both.
            if (SomewhereInShootZone && !_ShootButtonWasPressed) // Need to change state
            {
                _ShootButtonWasPressed = true;
                _ShootButtonIsPressed = true;
            }
            else
            {
                _ShootButtonWasPressed = SomewhereInShootZone;
                _ShootButtonIsPressed = false;
            }
       }

        public void Draw(int LayerIndex)
        {
            // Accelerometer mode hides the virtual controls, although its zones are still set and
            // touches still fire.
            if (_Owner.Config.ControlMethod != Method.Accelerometer)
            {
                if (LayerIndex == RenderLayer)
                {
                    _Owner.SpriteRenderer.Draw(TextureHandler.Textures["MoveBorder"], new Vector2(_MoveZone.X - ButtonInset, _MoveZone.Y - ButtonInset), Color.White);
                    _Owner.SpriteRenderer.Draw(TextureHandler.Textures["ShootBorder"], new Vector2(_ShootZone.X - ButtonInset, _ShootZone.Y - ButtonInset), Color.White);

                    _Owner.SpriteRenderer.Draw(TextureHandler.Textures["Button"],
                        new Vector2(_MoveButtonTopMiddle.X - (TextureHandler.Textures["Button"].Bounds.Width / 2.0f), _MoveButtonTopMiddle.Y), Color.White);

                    // While fire is held, the button is drawn flipped vertically so it looks
                    // pressed.
                    if (_ShootButtonWasPressed)
                    {
                        _Owner.SpriteRenderer.Draw(TextureHandler.Textures["Button"], _ShootButtonTopLeft, null, Color.Red, 0.0f, Vector2.Zero, 
                            1.0f, SpriteEffects.FlipVertically, 0.5f);
                    }
                    else
                    {
                        _Owner.SpriteRenderer.Draw(TextureHandler.Textures["Button"], _ShootButtonTopLeft, Color.Red);
                    }
                 }
             }
         }

        #endregion
        #region Reset and Resurrection

        public void Reset()
        {
            // A ControlMethod that matches no case leaves the zones unchanged. Example for
            // right-hand mode with a 200 by 100 move border and a screen height of 800: Y = 800 -
            // 100 + 2 - 48 = 654, width 196, height 96. Texture sizes are read here, so the
            // textures must be loaded first.
            switch (_Owner.Config.ControlMethod)
            {
                case Method.RightHandVirtualStick:
                    _MoveZone = new Rectangle(2, (int)(Constants.ScreenHeight - TextureHandler.Textures["MoveBorder"].Bounds.Height + ButtonInset) - BottomMargin, (int)(TextureHandler.Textures["MoveBorder"].Bounds.Width - (ButtonInset * 2)), (int)(TextureHandler.Textures["MoveBorder"].Bounds.Height - (ButtonInset * 2)));
                    _ShootZone = new Rectangle((int)(Constants.ScreenWidth - TextureHandler.Textures["ShootBorder"].Bounds.Width + ButtonInset), (int)(Constants.ScreenHeight - TextureHandler.Textures["ShootBorder"].Bounds.Height + ButtonInset) - BottomMargin, (int)(TextureHandler.Textures["ShootBorder"].Bounds.Width - (ButtonInset * 2)), (int)(TextureHandler.Textures["ShootBorder"].Bounds.Height - (ButtonInset * 2)));
                break;
                case Method.LeftHandVirtualStick:
                    // Left-hand mode mirrors the right-hand layout: the move zone goes to the
                    // right edge and the shoot zone to X = 2.
                    _MoveZone = new Rectangle((int)(Constants.ScreenWidth - (TextureHandler.Textures["MoveBorder"].Bounds.Width + ButtonInset)), (int)(Constants.ScreenHeight - TextureHandler.Textures["MoveBorder"].Bounds.Height + ButtonInset) - BottomMargin, (int)(TextureHandler.Textures["MoveBorder"].Bounds.Width - (ButtonInset * 2)), (int)(TextureHandler.Textures["MoveBorder"].Bounds.Height - (ButtonInset * 2)));
                    _ShootZone = new Rectangle(2, (int)(Constants.ScreenHeight - TextureHandler.Textures["ShootBorder"].Bounds.Height + ButtonInset) - BottomMargin, (int)(TextureHandler.Textures["ShootBorder"].Bounds.Width - (ButtonInset * 2)), (int)(TextureHandler.Textures["ShootBorder"].Bounds.Height - (ButtonInset * 2)));
                break;
                case Method.Accelerometer:
                    _MoveZone = new Rectangle(2, (int)(Constants.ScreenHeight - TextureHandler.Textures["MoveBorder"].Bounds.Height + ButtonInset) - BottomMargin, (int)(TextureHandler.Textures["MoveBorder"].Bounds.Width - (ButtonInset * 2)), (int)(TextureHandler.Textures["MoveBorder"].Bounds.Height - (ButtonInset * 2)));
                    _ShootZone = new Rectangle(0, 0, Constants.ScreenWidth, Constants.ScreenHeight);
                break;
            }

            // The button starts centred in the move zone, on its top edge.
            _MoveButtonTopMiddle = new Vector2(_MoveZone.X + (_MoveZone.Width / 2.0f), _MoveZone.Y);
            _ShootButtonTopLeft = new Vector2(_ShootZone.X, _ShootZone.Y);
        }

        #endregion
        #region Simple Accessor

        public float MoveOffset
        {
            get 
            {
                // In the virtual stick modes the offset is the button's distance from the zone
                // centre. It ranges over plus or minus half the zone width less half a button, so
                // a zone 196 wide with a button 60 wide gives -68 to 68.
                if (_Owner.Config.ControlMethod == Method.Accelerometer)
                {
                    // Tilts under 3 give 0, so 2.9 reads as still while 3 jumps straight to 30.
                    if (Math.Abs(_Owner.Input.TiltData.X) < MinimumMoveSensitivity)
                    { return 0.0f; } // If they're not really moving, overall moveOffset should be 0.
                    else
                    { return _Owner.Input.TiltData.X * TiltToZoneTranslationValue; }
                }
                else
                { return _MoveButtonTopMiddle.X - (_MoveZone.X + (_MoveZone.Width / 2.0f)); }
            }
        }

        public bool ShootButtonJustPressed
        { get { return _ShootButtonIsPressed; } }

        public bool TouchRegistered
        { get { return _Owner.Input.TouchRegistered; } }

        #endregion
    }
}
