using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input.Touch;
using Microsoft.Xna.Framework.Media;

using TelleFen;
// Galaxy Raiders - Vertical ribbon to fly through to earn bonus points

namespace GalaxyRaiders
{
    /// <summary>
    /// A gate is two posts. The left post carries the gate's position and active state, and the
    /// right post mirrors it.
    /// </summary>
    public class BonusGate : StoreableObject
    {
        // Rendering Order
        const int PostRenderLayer = 2;

        // Positioning and flight constants
        const float Margin = 32f;
        public const float MaximumWidth = 80f;
        public const float MinimumWidth = 40f;
        public const float WidthModifier = .4f;
        public const float SpeedBase = 8f;
        public const float SpeedModifier = .3f;
        public const int FrequencyModulator = 45;
        public const int LastLaunchUpdate = 110;
        public const int ClearedScore = 250;

        // References...
        private RaidersSceneBase _Owner;

        // Left and right gate post mobile objects (for ease of drawing)
        private MobileObject _LeftSideMarker;
        private MobileObject _RightSideMarker;

        // Slightly smaller than the overall width because we don't want the gate's male/female connecters to be crunched...
        private Rectangle _FlyThroughArea;
        private float _Speed;
        private float _Width;

        // Connector to the gate post's position, for ease of informational use...
        // Note - left marker position is used
        public Vector2 Position
        {
            get { return _LeftSideMarker.Position; }
        }

        // Connector to the gate's width, same - don't rely on it!
        public float Width
        {
            get
            {
                // Measured between post origins, so this includes one frame width. A _Width of 60
                // with 32-wide frames gives 92.
                return _RightSideMarker.Position.X - _LeftSideMarker.Position.X;
            }
        }

        // Connector to the whether we're active (sigh)
        public bool Active
        {
            get { return _LeftSideMarker.Active; }
        }

        // Tiny flag used for score collation during scene
        public bool Passed
        {
            get;
            set;
        }

        // Constructor - just bootstrapping
        public BonusGate(GameplayScene Owner, string ObjectName)
            : base(ObjectName, "Tellenex_Raiders_GameState")
        {
            // References and assumed/pre-calculated visuals
            _Owner = Owner;

            _LeftSideMarker = new MobileObject(Owner);
            _RightSideMarker = new MobileObject(Owner);
            // Stays empty until the first Update, so a pass cannot register before then.
            _FlyThroughArea = Rectangle.Empty;
        }

        // Update - only the active and visible junk
        public void Update()
        {
            // When the gate drops two frame heights below the screen, only the left marker is
            // deactivated. Since Active reads that marker, both posts stop updating.
            if (Active)
            {
                _LeftSideMarker.Update();
                _RightSideMarker.Update();

                // Fade out into the fog - really should be in a calling function to keep this a nice, encapsulated module
                // It is on its way out the bottom of the screen...
                if (Position.Y > Player.BaseY && !Passed && _LeftSideMarker.FrameNo != 2)
                {
                    // Failed to score this one - couple the sound, animation and colour scheme
                    // set "fail" frames and bleed out to red
                    AudioHandler.PlaySound("GateMiss");
                    // Frame 2 marks a miss. Checking for it makes the miss sound play once, and a
                    // passed gate never reaches here.
                    _LeftSideMarker.FrameNo = 2;
                    _RightSideMarker.FrameNo = 2;
                }

                // Check down screen
                if (Position.Y > Constants.ScreenHeight + _LeftSideMarker.FrameSize.Y * 2)
                    _LeftSideMarker.Active = false;

                // X position is centred so we take half, same with the Fly-Through area (being
                // calculated separately because it's smaller than the frame height and width
                _FlyThroughArea.X = (int)(_LeftSideMarker.Position.X + _LeftSideMarker.FrameSize.X/2);
                // If post positions are centres, the area exactly fills the gap between the posts.
                // A left post at 100 with a 32-wide frame and width 60 gives 116–176, and the
                // right post spans 176–208. Vertically the area is one frame high, centred on the
                // post.
                _FlyThroughArea.Y = (int)(_LeftSideMarker.Position.Y - _LeftSideMarker.FrameSize.Y/2);
                // Recomputed every update because it follows the moving posts. Values are
                // truncated to whole pixels.
                _FlyThroughArea.Width = (int)_Width;
                _FlyThroughArea.Height = _LeftSideMarker.FrameSize.Y;
            }
        }

        // Draw the thing!
        public void Draw(int LayerIndex)
        {
            // left and right are basically re-running the same code
            _LeftSideMarker.Draw(LayerIndex);
            _RightSideMarker.Draw(LayerIndex);
        }

        // Blunt instrument (in between gameplay reinit spurts)
        public void Reset()
        {
            // Hides both posts but keeps speed, width and frames, so Start is needed before reuse.
            Passed = false;
            _LeftSideMarker.Active = false;
            _LeftSideMarker.Visible = false;
            _RightSideMarker.Active = false;
            _RightSideMarker.Visible = false;
        }

        // Save state engage...
        public override void PrepareForStorage()
        {
            // Only the left marker is stored. Active is not saved and the right post is rebuilt
            // from the left on restore.
            base.PrepareForStorage();
            AddStoredSetting("Speed", _Speed);
            AddStoredSetting("Width", _Width);
            AddStoredSetting("Passed", Passed);
            AddStoredSetting("XPos", _LeftSideMarker.Position.X);
            AddStoredSetting("YPos", _LeftSideMarker.Position.Y);
            AddStoredSetting("Visible", _LeftSideMarker.Visible);
            AddStoredSetting("Frame", _LeftSideMarker.FrameNo);
        }

        public override void RecoverFromRestore()
        {
            base.RecoverFromRestore();
            // Start must run first. It resets frame, Passed and position (drawing a random X), and
            // the stored values below then overwrite them.
            Start(GetStoredSetting<float>("Speed"), GetStoredSetting<float>("Width"));
            _LeftSideMarker.Position.X = GetStoredSetting<float>("XPos");
            _LeftSideMarker.Position.Y = GetStoredSetting<float>("YPos");
            _LeftSideMarker.FrameNo = GetStoredSetting<int>("Frame");
            _LeftSideMarker.Visible = GetStoredSetting<bool>("Visible");
            // Active is not stored, so it is taken from Visible.
            _LeftSideMarker.Active = _LeftSideMarker.Visible;

            // Right-side marker is left at the default - in position, and visible is enough to let the general bonus gate drawing work
            _RightSideMarker.Position.X = _LeftSideMarker.Position.X + _Width + _LeftSideMarker.FrameSize.X;
            _RightSideMarker.Position.Y = _LeftSideMarker.Position.Y;
            // Copying the frame keeps the miss or cleared colouring matched on both posts.
            _RightSideMarker.FrameNo = _LeftSideMarker.FrameNo;
            _RightSideMarker.Visible = _LeftSideMarker.Visible;
            _RightSideMarker.Active = _LeftSideMarker.Active;
            // Restored last because Start set Passed to false.
            Passed = GetStoredSetting<bool>("Passed");
        }

        // Initialize with the overall speed of its flight pattern, and the width between the two gates
        public void Start(float Speed, float Width)
        {
            // Our speed is used elsewhere if we're still visible...
            _Speed = Speed;
            _Width = Width;
            Passed = false;

            // First, set position and velocity for the left-side gate post, and mark active
            // overwriting the sprite texture and frame number
            _LeftSideMarker.SetTexture("GatePost", TextureHandler.Textures["GatePost"].Bounds.Height, TextureHandler.Textures["GatePost"].Bounds.Height, PostRenderLayer);
            _LeftSideMarker.Depth = 0.3f;
            _LeftSideMarker.FrameNo = 1;
            // Frames are cut as squares of the texture height, so FrameSize.X equals that height.
            // The collision radius is half of it.
            _LeftSideMarker.SetCollisionRadius(_LeftSideMarker.FrameSize.X / 2);
            // Keeps the whole gate within Margin of both sides. With a 480-wide screen, width 60
            // and 32-wide frames, the random part is up to 324, so X is 32–356 and the right post
            // reaches 448 = 480 - 32.
            _LeftSideMarker.Position.X = Utility.GetNextRandom(Constants.ScreenWidth - (Margin * 2 + Width + _LeftSideMarker.FrameSize.X)) + Margin;
            // Starts one frame height above the top so it slides in from off screen.
            _LeftSideMarker.Position.Y = -_LeftSideMarker.FrameSize.Y;
            _LeftSideMarker.Velocity.Y = Speed;
            _LeftSideMarker.Active = true;
            _LeftSideMarker.Visible = true;

            // Set for right-side (limited place to put this, sorryu!)
            _RightSideMarker.SetTexture("GatePost", TextureHandler.Textures["GatePost"].Bounds.Height, TextureHandler.Textures["GatePost"].Bounds.Height, PostRenderLayer);
            _RightSideMarker.Depth = 0.5f;
            _RightSideMarker.FrameNo = 1;
            _RightSideMarker.SetCollisionRadius(_LeftSideMarker.FrameSize.X / 2);
            _RightSideMarker.Position.X = _LeftSideMarker.Position.X + Width + _LeftSideMarker.FrameSize.X;
            _RightSideMarker.Position.Y = _LeftSideMarker.Position.Y;
            // Velocity is a struct copy, so both posts move by the same step each update.
            _RightSideMarker.Velocity = _LeftSideMarker.Velocity;
            _RightSideMarker.Active = true;
            _RightSideMarker.Visible = true;
        }

        // Check for collision with player (or past the point where we can score, marker
        public void CheckCollision(Player OneUp)
        {
            // Hitting either post is handled as an impact from the left marker. Returning skips
            // the pass check, so a hit is never also scored.
            if (_LeftSideMarker.HandleCollision(OneUp) != null || _RightSideMarker.HandleCollision(OneUp) != null)
            {
                // We only collide with the 'copter elements, but none the less, I'm checking
                if (OneUp.Active && !OneUp.IsInvulnerable)
                {
                    OneUp.HandleImpact(_LeftSideMarker);
                    return;
                }
            }

            // A pass counts only once, and only while the gate is still above Player.BaseY. The
            // player's position is truncated to whole pixels for the test.
            if (OneUp.Active && !Passed && Position.Y < Player.BaseY && _FlyThroughArea.Contains((int)OneUp.Position.X, (int)OneUp.Position.Y))
            {
                Passed = true;
                _LeftSideMarker.FrameNo = 3;
                _RightSideMarker.FrameNo = 3;
                AudioHandler.PlaySound("GateClear");
            }
        }

        // Used by bonus level
        public void SetPosition(float XPos, float YPos)
        {
            // Relies on _Width from an earlier Start, and leaves Passed and frames unchanged.
            _LeftSideMarker.Position.X = XPos;
            _LeftSideMarker.Position.Y = YPos;
            _LeftSideMarker.Visible = true;
            _LeftSideMarker.Active = true;

            // Same spacing rule as Start, keeping the posts _Width plus one frame apart.
            _RightSideMarker.Position.X = _LeftSideMarker.Position.X + _Width + _LeftSideMarker.FrameSize.X;
            _RightSideMarker.Position.Y = _LeftSideMarker.Position.Y;
            _RightSideMarker.Visible = true;
            _RightSideMarker.Active = true;
        }
    }
}
