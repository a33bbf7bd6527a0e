using System;
using System.Linq;
using TelleFen;
using Tellenex.ArcadeCollection;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;

namespace GalaxyRaiders
{
    public class BossController : MobileObject
    {
        #region Constants
        private const int RenderLayer = 2;
        private const float RingDistanceFromCentreBase = 112.0f;
        private const float RingDistanceIncrement = 48.0f;
        private const float Scaling = 3.0f;
        private const float BaseY = 250.0f;
        private const float Speed = 2.0f;
        private const float Margin = 176.0f;
        public const int CellRingCount = 2;
        public const int CellsPerRing = 12;
        public const int SwarmerRegenerationUpdates = 300;
        private const float RingRotationSpeed = 0.02f;
        private const int ShieldSegmentCount = 6;
        private const float ShieldYOffset = 16.0f;
        private const int DeathSequenceUpdateCount = 60;
        public const int ExplosionCount = 5;
        public const int ExplosionParticles = 20;
        public const int ExplosionParticleMinLife = 3;
        public const int ExplosionParticleMaxLife = 8;
        public const int ExplosionDelay = 10;
        /// <summary>
        /// Integer constant: 60 / 20 = 3.
        /// </summary>
        public const int ExplosionScaleup = DeathSequenceUpdateCount / 20;
        public const int BaseScore = 2000;
        public const int ScoreMultiplier = 125;
        #endregion

        #region Shield Segment Class
        /// <summary>
        /// Provides a basic shield segment for the boss's rotating shield ring.
        /// </summary>
        private class ShieldSegment : CollidableObject
        {
            #region Constants
            private const int BaseHits = 5;
            private const int MaximumHits = 10;
            private const float Knockback = 4.0f;
            #endregion

            // Keeps track of this shield's initial hit count.
            private int _TotalHits;

            // Keeps track of this shields remaining hit count.
            private int _RemainingHits;

            #region Properties
            /// <summary>
            /// Indicates whether this shield component is currently able to take damage, which
            /// in turn depends on whether the boss has arrived at its destination.
            /// </summary>
            public bool TakingDamage { get; set; }
            #endregion

            /// <summary>
            /// Creates and initializes an instance of the ShieldSegment class.
            /// </summary>
            /// <param name="Owner">The scene to which this object belongs.</param>
            /// <param name="Index">The index of this object in the boss's shield.</param>
            public ShieldSegment(RaidersSceneBase Owner, int Index)
                : base(Owner, "BossShield" + Index, "Tellenex_Raiders_GameState") { }

            /// <summary>
            /// Prepares the shield segment for use by configuring default properties.
            /// </summary>
            public void Initialize()
            {
                SetTexture("BossShield", RenderLayer);
                Depth = 0.5f;
                FrameNo = 0;

                // The collision area is a square sized from the frame width on both axes.
                SetCollisionArea(new Rectangle(0, 0, FrameSize.X, FrameSize.X));
            }

            /// <summary>
            /// Write out settings for this segment.
            /// </summary>
            public override void PrepareForStorage()
            {
                base.PrepareForStorage();

                AddStoredSetting("Hits_T", _TotalHits);
                AddStoredSetting("Hits_R", _RemainingHits);
                AddStoredSetting("CanBeHit", TakingDamage);
            }

            /// <summary>
            /// Read in this segment's settings.
            /// </summary>
            public override void RecoverFromRestore()
            {
                base.RecoverFromRestore();

                _TotalHits = GetStoredSetting<int>("Hits_T");
                _RemainingHits = GetStoredSetting<int>("Hits_R");
                TakingDamage = GetStoredSetting<bool>("CanBeHit");
            }

            /// <summary>
            /// Activates this segment for the current level.
            /// </summary>
            public void Activate(int LevelIndex)
            {
                // Set up the shield strength for the current level.
                _TotalHits = Math.Min(BaseHits + LevelIndex / 4, MaximumHits);
                // Strength grows by one hit every four levels and is capped at 10. Level 0 gives
                // 5, level 8 gives 7, and level 20 or later gives 10.
                _RemainingHits = _TotalHits;
                // Segments stay immune until the boss has descended to BaseY, where Update enables
                // damage.
                TakingDamage = false;
                Fade = new Color(0, 1.0f, 1.0f, 1.0f);

                // Reset the shield.
                Visible = true;
                // Starts above the screen. Update brings it down to its slot under the boss.
                Position.Y = -FrameSize.Y;
            }

            /// <summary>
            /// Handle collision with a bullet by losing an HP.
            /// </summary>
            public override void HandleImpact(CollidableObject ImpactedObject)
            {
                if (TakingDamage)
                {
                    // The decrement happens before the test, so the final hit hides the segment
                    // instead of fading it to zero. For example, with 5 total, one hit leaves 4/5,
                    // so A, G and B become 204.
                    if ((--_RemainingHits) > 0)
                    {
                        // Update the shield's appearance to show that it's been hit.
                        Fade.A = (byte)(255 * ((float)_RemainingHits / _TotalHits));
                        Fade.G = Fade.A;
                        Fade.B = Fade.A;

                        // Knock back the shield.
                        Position.Y -= Knockback;
                    }
                    else
                        Visible = false;
                }

                // Passed to the base even while immune.
                base.HandleImpact(ImpactedObject);
            }
        }
        #endregion

        // The boss' rotating shield segments.
        private ShieldSegment[] _ShieldComponents;

        // The current grid positions of the swarmer cells around the boss, based on rings and angle from starting point.
        private Vector2[][] _SwarmerShellCells;

        // Keeps track of the current angle of the boss' swarmer rings.
        private float _AngleTicker;

        // The total width of the boss' shield at any given time.
        private float _TotalShieldWidth;

        // Keeps track of how many updates the boss has remaining on its death sequence, or 0 if it's alive.
        private int _UpdatesUntilDead;

        #region Properties
        /// <summary>
        /// The type of swarm that the boss generates.
        /// </summary>
        public int SwarmerType { get; set; }

        /// <summary>
        /// Gets the radius within which a fireball will explode when it impacts the boss.
        /// </summary>
        public float FireballRadius { get { return _FrameSize.Y * Scaling / 2; } }
        #endregion

        /// <summary>
        /// Creates and initializes an instance of the BossController class.
        /// </summary>
        /// <param name="Owner">The scene to which this object belongs.</param>
        public BossController(RaidersSceneBase Owner)
            : base(Owner, "Boss", "Tellenex_Raiders_GameState")
        {
            _ShieldComponents = new ShieldSegment[ShieldSegmentCount];

            for (int i = 0; i < ShieldSegmentCount; i++)
                _ShieldComponents[i] = new ShieldSegment(Owner, i);

            _SwarmerShellCells = new Vector2[CellRingCount][];

            for (int i = 0; i < CellRingCount; i++)
                _SwarmerShellCells[i] = new Vector2[CellsPerRing];
        }

        /// <summary>
        /// Initialize the boss and its shield.
        /// </summary>
        public void Initialize()
        {
            _TotalShieldWidth = 0.0f;

            for (int i = 0; i < ShieldSegmentCount; i++)
            {
                _ShieldComponents[i].Initialize();
                // Segments sit side by side, so their widths add up to the span that is centred on
                // the boss in Update.
                _TotalShieldWidth += _ShieldComponents[i].FrameSize.X;
            }

            for (int ring = 0; ring < CellRingCount; ring++)
            {
                _SwarmerShellCells[ring] = new Vector2[BossController.CellsPerRing];

                // PiOver2 / 3 is 30 degrees, so 12 cells close a full circle. The ring radii are
                // 112 and 160.
                for (int i = 0; i < CellsPerRing; i++)
                    _SwarmerShellCells[ring][i] = Utility.AngledNormal(MathHelper.PiOver2 / 3 * i) *
                        (RingDistanceFromCentreBase + (RingDistanceIncrement * ring));
            }
        }

        /// <summary>
        /// Update the boss's ring, if active, and shield, and process death once its time has come.
        /// </summary>
        public override void Update()
        {
            // Run the death sequence, wearing down the shield as it goes.
            if (_UpdatesUntilDead > 0)
            {
                // Each update of the death sequence costs every damageable segment one hit.
                // Segments with at most 60 hits left (the cap is 10) vanish before the boss does.
                for (int i = 0; i < ShieldSegmentCount; i++)
                    _ShieldComponents[i].HandleImpact(null);
                
                if (--_UpdatesUntilDead < 1)
                {
                    Active = false;
                    Visible = false;
                }
            }
            else if (Active)
            {
                FrameNo = (FrameNo + 1) % LastFrame;

                // The boss descends from -250 at speed 2 and takes about 250 updates to arrive. On
                // passing BaseY it snaps to it, starts moving sideways in a random direction, and
                // its shields become damageable. Velocity.Y becomes zero here, which changes how
                // the shield update below behaves.
                if(Position.Y > BaseY)
                {
                    Position.Y = BaseY;

                    Velocity = new Vector2(Speed * Utility.GetNextRandomSign(), 0);

                    for (int i = 0; i < ShieldSegmentCount; i++)
                        _ShieldComponents[i].TakingDamage = true;
                }

                // Reverses only when moving toward the nearer edge. This way a boss that
                // overshoots the 176 margin is not flipped back and forth every update.
                if((Position.X < Margin) && (Velocity.X < 0) || (Position.X > Constants.ScreenWidth - Margin) && (Velocity.X > 0))
                    Velocity.X = -Velocity.X;

                // Wrapping keeps the stored angle within [0, 2π).
                _AngleTicker = (_AngleTicker + RingRotationSpeed) % (MathHelper.Pi * 2);
                SetSwarmerCellPositions();
            }

            base.Update();

            // Bounce the boss shield positions based on the current position.
            for (int i = 0; i < ShieldSegmentCount; i++)
            {
                // Lays segments out left to right, centred on the boss, using each segment's
                // centre. For example, 6 segments 32 wide span 192, and segment 0 sits at X - 96 +
                // 16 = X - 80.
                _ShieldComponents[i].Position.X = Position.X - (_TotalShieldWidth / 2) + 
                    (i * _ShieldComponents[i].FrameSize.X) + _ShieldComponents[i].FrameSize.X * .5f;

                // The increment inside the test has a side effect. While the boss holds its
                // height, each segment creeps down 1 per update to recover knockback, until it
                // passes its slot. Otherwise it is snapped to the slot.
                if ((Velocity.Y == 0) && ((_ShieldComponents[i].Position.Y += 1) <= Position.Y + FrameSize.Y / 2 * Scaling + ShieldYOffset))
                    continue;

                _ShieldComponents[i].Position.Y = Position.Y + FrameSize.Y / 2 * Scaling + ShieldYOffset;
            }
        }

        /// <summary>
        /// Draw the boss and its shield
        /// </summary>
        public override void Draw(int LayerIndex)
        {
            base.Draw(LayerIndex);

            for (int i = 0; i < ShieldSegmentCount; i++)
                _ShieldComponents[i].Draw(LayerIndex);
        }

        /// <summary>
        /// Reset the boss and its shield.
        /// </summary>
        public override void Reset()
        {
            for (int i = 0; i < ShieldSegmentCount; i++)
                _ShieldComponents[i].Reset();

            base.Reset();
        }

        #region Save/Restore
        public override void PrepareForStorage()
        {
            base.PrepareForStorage();
            
            AddStoredSetting("Type", SwarmerType);
            AddStoredSetting("Angle", _AngleTicker);
            AddStoredSetting("DeadUD", _UpdatesUntilDead);
        }

        public override void RecoverFromRestore()
        {
            base.RecoverFromRestore();

            SwarmerType = GetStoredSetting<int>("Type");
            _AngleTicker = GetStoredSetting<float>("Angle");
            _UpdatesUntilDead = GetStoredSetting<int>("DeadUD");

            // Cell offsets are not stored, so they are rebuilt from the restored angle.
            SetSwarmerCellPositions();

            string TextureName = "Swarmer" + SwarmerType;

            // The texture depends on SwarmerType and is rebuilt from it. This setup must stay in
            // step with Activate.
            SetTexture(TextureName, Swarmer.SingleFrameWidth, TextureHandler.Textures[TextureName].Bounds.Height, RenderLayer);
            Depth = .5f;
            FrameNo = 0;
            Scale = Scaling;

            SetCollisionArea(new Rectangle(0, 0, (int)(FrameSize.X * Scaling), (int)(FrameSize.Y * Scaling)));
        }
        #endregion

        /// <summary>
        /// Check whether/how the boss impacts with an enemy projectile.
        /// </summary>
        public override CollidableObject HandleCollision(CollidableObject CheckAgainst)
        {
            // The shield is checked first. If that hit leaves the projectile non-collidable, the
            // boss itself is never tested. Otherwise the boss result replaces the shield result.
            CollidableObject ImpactedObject = CheckAgainst.HandleCollision(_ShieldComponents);

            // Only objects still collidable after the shield check can hit the boss.
            if(CheckAgainst.Collidable)
                ImpactedObject = CheckAgainst.HandleCollision(this);
           
            return ImpactedObject;
        }

        /// <summary>
        /// Handle the boss's impact with something.
        /// </summary>
        public override void HandleImpact(CollidableObject ImpactedObject)
        {
            // Start the death sequence unless it is already running.
            if (_UpdatesUntilDead < 1)
            {
                // Reached only when no death sequence is running, so HandleBossDeath fires once
                // per death.
                _UpdatesUntilDead = DeathSequenceUpdateCount;
                Velocity = Vector2.Zero;

                if (_Owner.GetType() == typeof(GameplayScene))
                    ((GameplayScene)_Owner).HandleBossDeath();
            }

            base.HandleImpact(ImpactedObject);
        }

        /// <summary>
        /// Configures the boss and its shield afresh for the next level.
        /// </summary>
        public void Activate(int LevelIndex)
        {
            // Pick a swarm type between 1 and 7
            SwarmerType = LevelIndex / 4 % 7 + 1;
            // Levels 0–3 give type 1 and levels 4–7 give type 2. The types cycle, so level 28
            // gives type 1 again.
            string TextureName = "Swarmer" + SwarmerType;

            SetTexture(TextureName, Swarmer.SingleFrameWidth, TextureHandler.Textures[TextureName].Bounds.Height, RenderLayer);
            Depth = .5f;
            FrameNo = 0;
            Scale = Scaling;

            SetCollisionArea(new Rectangle(0, 0, (int)(FrameSize.X * Scaling), (int)(FrameSize.Y * Scaling)));

            Position = new Vector2(Constants.ScreenWidth / 2.0f, -BaseY);
            Velocity = new Vector2(0, Speed);
            Visible = true;
            Active = true;

            // Cell positions are not recalculated until the first active Update.
            _AngleTicker = 0.0f;

            for (int i = 0; i < ShieldSegmentCount; i++)
                _ShieldComponents[i].Activate(LevelIndex);
        }

        /// <summary>
        /// Gets the current position of a swarm cell.
        /// </summary>
        /// <param name="Ring">The ring in which the cell resides.</param>
        /// <param name="Cell">The cell to query.</param>
        /// <returns>The absolute position of that cell in game coordinates.</returns>
        public Vector2 CellCurrentPosition(int Ring, int Cell)
        {
            return Position + _SwarmerShellCells[Ring][Cell];
        }

        /// <summary>
        /// Sets the locations for each swarmer cell as it rotate around its shell ring.
        /// </summary>
        private void SetSwarmerCellPositions()
        {
            for (int Ring = 0; Ring < CellRingCount; Ring++)
            {
                for (int i = 0; i < CellsPerRing; i++)
                {
                    // Even rings turn one way and odd rings the other.
                    if ((Ring % 2) < 1)
                        _SwarmerShellCells[Ring][i] = Utility.AngledNormal(MathHelper.PiOver2 / 3 * i + _AngleTicker) *
                            (RingDistanceFromCentreBase + (RingDistanceIncrement * Ring));
                    else
                        _SwarmerShellCells[Ring][i] = Utility.AngledNormal(MathHelper.PiOver2 / 3 * i - _AngleTicker) *
                            (RingDistanceFromCentreBase + (RingDistanceIncrement * Ring));
                }
            }
        }
    }
}
