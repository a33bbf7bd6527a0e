using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using TelleFen;

namespace GalaxyRaiders
{
    /// <summary>
    /// The player ship moves between PlayState values, and it owns three rotating shield segments.
    /// </summary>
    public class Player : MobileObject
    {
        /// <summary>
        /// Describes the state of play for the player at any point.
        /// </summary>
        public enum PlayState
        {
            /// <summary>
            /// State is saved as an int (see PrepareForStorage), so renumbering these values would
            /// misread stored games.
            /// </summary>
            EnteringPlay = 0,
            InPlay = 1,
            Dying = 2,
            ExitingPlay = 3
        }

        #region Constants
        private const float SensitivityModifier = 7.5f;
        private const float ExitCompleteHeightDifference = -1200.0f;
        private const int ShieldComponentCount = 3;
        private const float ShieldRotationSpeed = 0.1f;
        private const float ShieldRadius = 48.0f;
        private const int StartingBullets = 3;
        private const int MaxBullets = 5;
        private const int MaxShields = 5;
        /// <summary>
        /// BaseY is the resting height in play. Exit completes when Y drops below -BaseY, which is
        /// -600.
        /// </summary>
        public const float BaseY = 600.0f;
        public const float MaxMoveSpeed = 5.0f; 
        public const int NewLifeInvulnerabilityUpdates = 150;
        public const int ExitLevelUpdates = 200;
        public const int InvulnerabilityFlashCycle = 6;
        public const int DeathParticles = 40;
        public const int DeathParticleMinLife = 8;
        public const int DeathParticleMaxLife = 20;
        public const float VelocityIncrease = 0.1f;
        #endregion

        // The state of play for this instance of the player's ship.
        public PlayState State;
        
        // Tracks remaining updates until we're allowed to reincarnate.
        private int _UpdatesUntilRebirth;

        // Counts down updates until we're no longer invulnerable after a new life has begun.
        private int _InvulnerabilityUpdatesRemaining;
        
        // References to the shield's rotating circle.
        private CollidableObject[] _ShieldComponents;

        // The current angle used to position the player's shield.
        private float _AngleTicker;

        #region Properties
        /// <summary>
        /// Gets the location from which the player's fires.
        /// </summary>
        public Vector2 GunPosition
        {
            // This is an offset from the ship's position, not a world position. For a
            // 32-pixel-high frame it gives (0, -16).
            get { return new Vector2(0, -FrameSize.Y / 2.0f); }
        }

        /// <summary>
        /// Indicates whether the player is invulnerable
        /// </summary>
        public bool IsInvulnerable
        {
            // The ship is invulnerable in every state except InPlay, so it cannot die while
            // entering, dying or exiting.
            get { return (State != PlayState.InPlay) || (_InvulnerabilityUpdatesRemaining > 0); }
        }

        /// <summary>
        /// Indicates that the player is ready to reincarnate.
        /// </summary>
        public bool ReadyForRebirth
        {
            // The rebirth countdown only runs while the ship is inactive (see Update).
            get { return (State == PlayState.Dying) && (_UpdatesUntilRebirth < 1); }
        }

        /// <summary>
        /// Indicates that the player has completed the process of exiting the battle,
        /// because of a boss-kill condition.
        /// </summary>
        public bool CompletedExit
        {
            get { return (State == PlayState.ExitingPlay) && (Position.Y < -BaseY); }
        }

        /// <summary>
        /// Gets or sets the number of shots the player can fire per button press.
        /// </summary>
        public int BulletsAvailable { get; set; }

        /// <summary>
        /// Gets whether the player can receive a 'double firepower' bonus.
        /// </summary>
        public bool BulletPowerUpAvailable
        {
            get { return BulletsAvailable < MaxBullets; }
        }

        /// <summary>
        /// Gets whether the player can receive a 'shield' bonus.
        /// </summary>
        public bool ShieldPowerUpAvailable
        {
            get
            {
                // Returns true if at least one of the three segments is hidden.
                bool Available = false;

                for (int i = 0; i < ShieldComponentCount; i++)
                {
                    if (!_ShieldComponents[i].Visible)
                        Available = true;
                }

                return (Available);
            }
        }

        /// <summary>
        /// Sets the velocity of the player based on touchscreen input.
        /// </summary>
        public float XStep
        {
            set
            {
                // The input is divided by 7.5 and capped at 5 while its sign is kept. A value of
                // 30 gives 4, -60 gives -5, and 0 gives 0.
                if (State == PlayState.InPlay)
                    Velocity.X = Math.Sign(value) * Math.Min(Math.Abs(value) / SensitivityModifier, MaxMoveSpeed);
                else
                    Velocity.X = 0;
            }
        }
        #endregion

        private const int RenderLayer = 2;

        /// <summary>
        /// Creates and initializes an instance of the Player class.
        /// </summary>
        /// <param name="Owner">The scene to which this object belongs.</param>
        /// <param name="ObjectName">The name of this object.</param>
        public Player(RaidersSceneBase Owner, string ObjectName)
            : base (Owner, ObjectName, "Tellenex_Raiders_GameState")
        {
            // The segments exist from construction, but they only get textures and collision radii
            // in Initialize.
            _ShieldComponents = new CollidableObject[ShieldComponentCount];

            for (int i = 0; i < ShieldComponentCount; i++)
                _ShieldComponents[i] = new CollidableObject(Owner);
        }

        /// <summary>
        /// Initializes this player object, setting defaults for its properties and
        /// activating the nested CollidableObjects as required.
        /// </summary>
        public void Initialize()
        {
            SetTexture("Player", RenderLayer);
            Depth = .5f;

            SetCollisionArea(new Rectangle(2, 0, 28, 32));

            for (int i = 0; i < ShieldComponentCount; i++)
            {
                _ShieldComponents[i].SetTexture("BossShield", RenderLayer);
                _ShieldComponents[i].Depth = .5f;
                    _ShieldComponents[i].FrameNo = 0;
                    _ShieldComponents[i].Fade = Color.LightGreen;
                // The radius is half the texture width, so a segment's collision circle spans the
                // full sprite width.
                _ShieldComponents[i].SetCollisionRadius(TextureHandler.Textures["BossShield"].Bounds.Width / 2.0f);
            }
        }

        /// <summary>
        /// Updates the player object.
        /// </summary>
        public override void Update()
        {
            // While inactive, only the rebirth countdown advances. Math.Max stops it at 0 instead
            // of letting it go negative.
            if (!Active)
                _UpdatesUntilRebirth = Math.Max(0, --_UpdatesUntilRebirth);
            else
            {
                // Bring the player into play.
                if ((State == PlayState.EnteringPlay) && (Position.Y + Velocity.Y <= BaseY))
                {
                    // The ship snaps to BaseY on the update where the next step would reach or
                    // pass it, so it stops at exactly 600.
                    State = PlayState.InPlay;
                    Velocity.Y = 0;
                    Position.Y = BaseY;
                }

                // Remove the player from play.
                if (State == PlayState.ExitingPlay)
                {
                    // The ship accelerates upward by 0.1 per update, capped at -5. From rest it
                    // reaches the cap after 50 updates.
                    Velocity.Y = Math.Max(-5.0f, Velocity.Y - VelocityIncrease);
                }

                // Clamp the player's boundaries at the edge of the screen.
                Position.X = MathHelper.Clamp(Position.X, FrameSize.X, Constants.ScreenWidth - FrameSize.X);

                // The countdown runs from 150 after a new life. The flash test below dims the ship
                // when the remainder is 4 or 5, which is 2 of every 6 updates. At 0 the remainder
                // is 0, so White is restored.
                _InvulnerabilityUpdatesRemaining = Math.Max(0, --_InvulnerabilityUpdatesRemaining);

                // Flash the player while invulnerable.
                if ((_InvulnerabilityUpdatesRemaining % InvulnerabilityFlashCycle) > (InvulnerabilityFlashCycle / 2))
                    Fade = new Color(.25f, .25f, .25f, 0);
                else
                    Fade =  Color.White;
                
                // Modify the shield angle, and set the position of the shield circle components.
                _AngleTicker = (_AngleTicker + ShieldRotationSpeed) % (MathHelper.Pi * 2.0f);

                // The segments sit 2 PI / 3 apart around the rotating angle. The angle advances
                // 0.1 rad per update, about 63 updates per turn. The added quarter turn orients
                // each sprite across its radius.
                for (int i = 0; i < ShieldComponentCount; i++)
                {
                    _ShieldComponents[i].Position = Position + Utility.AngledNormal(_AngleTicker +
                        (MathHelper.Pi * 2.0f / ShieldComponentCount) * i) * ShieldRadius;

                    _ShieldComponents[i].Rotation = _AngleTicker + ((MathHelper.Pi * 2.0f / ShieldComponentCount) * i) +
                        (MathHelper.Pi / 2.0f);
                }
            }

            // This runs whether or not the ship is active.
            base.Update();
        }

        /// <summary>
        /// Draws the player, and the shield if active.
        /// </summary>
        public override void Draw(int LayerIndex)
        {
            // The shield segments are only drawn while the ship itself is visible.
            base.Draw(LayerIndex);

            if (Visible)
            {
                for (int i = 0; i < ShieldComponentCount; i++)
                    _ShieldComponents[i].Draw(LayerIndex);
            }
        }

        /// <summary>
        /// Handles whatever the player attempts to do when we impact something.
        /// </summary>
        public override void HandleImpact(CollidableObject ImpactedObject)
        {
            // Exact type match: only BonusPod itself is excluded, and a type derived from it would
            // still kill the ship.
            if (!IsInvulnerable && (ImpactedObject.GetType() != typeof(BonusPod)))
            {
                Reset();
                State = PlayState.Dying;
                // The rebirth wait reuses DeathParticles, so it lasts 40 updates.
                _UpdatesUntilRebirth = DeathParticles;

                AudioHandler.PlaySound("PlayerDeath");

                // Only an owner whose exact type is GameplayScene is told about the death.
                if (_Owner.GetType() == typeof(GameplayScene))
                    ((GameplayScene)_Owner).HandlePlayerDeath();
            }

            // The base handler runs on every impact, including ones the ship survives.
            base.HandleImpact(ImpactedObject);
        }

        #region Save/Restore

        public override void PrepareForStorage()
        {
            // Only the number of visible segments is saved, not which ones were visible.
            int ShieldComponentsActive = 0;

            for (int i = 0; i < ShieldComponentCount; i++)
            {
                if (_ShieldComponents[i].Visible)
                    ShieldComponentsActive++;
            }

            base.PrepareForStorage();

            AddStoredSetting("RebirthUD", _UpdatesUntilRebirth);
            AddStoredSetting("InvulnUD", _InvulnerabilityUpdatesRemaining);
            AddStoredSetting("MaxShots", BulletsAvailable);
            AddStoredSetting("Shields", ShieldComponentsActive);
            AddStoredSetting("State", Convert.ToInt32(State));
        }

        public override void RecoverFromRestore()
        {
            base.RecoverFromRestore();

            _UpdatesUntilRebirth = GetStoredSetting<int>("RebirthUD");
            _InvulnerabilityUpdatesRemaining = GetStoredSetting<int>("InvulnUD");
            BulletsAvailable = GetStoredSetting<int>("MaxShots");
            State = (PlayState)GetStoredSetting<int>("State");

            // ActivateShield reveals the first hidden segment, so this adds the saved count to any
            // segments already showing.
            for (int i = 0; i < GetStoredSetting<int>("Shields"); i++)
                ActivateShield();
        }
        #endregion

        /// <summary>
        /// Restarts the battle at the player end.
        /// </summary>
        /// <param name="ResetPowers">Indicates whether to reset the firepower and shield status.</param>
        public void StartNewLife(bool ResetPowers)
        {
            // The ship starts one frame height below the screen and rises at 5 per update until it
            // reaches BaseY.
            State = PlayState.EnteringPlay;
            Position.X = Constants.ScreenWidth / 2.0f;
            Position.Y = Constants.ScreenHeight + FrameSize.Y;
            Velocity.X = 0;
            Velocity.Y = -5.0f;
            // Invulnerability resets on every new life, whatever ResetPowers is.
            _InvulnerabilityUpdatesRemaining = NewLifeInvulnerabilityUpdates;

            if (ResetPowers)
            {
                _AngleTicker = 0.0f;

                for (int i = 0; i < ShieldComponentCount; i++)
                    _ShieldComponents[i].Visible = false;

                // Keeping powers still guarantees at least StartingBullets (3).
                BulletsAvailable = StartingBullets;
            }
            else
                BulletsAvailable = Math.Max(BulletsAvailable, StartingBullets);

            Visible = true;
            Active = true;
        }

        /// <summary>
        /// Makes the next shield ring visible if any are remaining.
        /// </summary>
        public void ActivateShield()
        {
            // Segments fill in index order. Nothing changes if all three are visible.
            for (int i = 0; i < ShieldComponentCount; i++)
            {
                if (!_ShieldComponents[i].Visible)
                {
                    _ShieldComponents[i].Visible = true;
                    break;
                }
            }
        }

        /// <summary>
        /// Checks for shield collisions against the supplied array.
        /// </summary>
        /// <param name="CheckAgainst">The array of objects to check for impact.</param>
        public void CheckShieldCollisions(CollidableObject[] CheckAgainst)
        {
            CollidableObject ImpactedObject = null;

            for (int i = 0; i < ShieldComponentCount; i++)
            {
                if (_ShieldComponents[i].Visible)
                {
                    ImpactedObject = _ShieldComponents[i].CheckCollision(CheckAgainst);

                    if (ImpactedObject != null)
                    {
                        // Non-player bullets are reset and the segment survives them. The player's
                        // own bullets pass through.
                        if ((ImpactedObject.GetType() == typeof(Bullet)) && (((Bullet)ImpactedObject).FiredBy != Bullet.Shooter.Player))
                            ImpactedObject.Reset();

                        // A Swarmer is the only object that uses up a segment. Several segments
                        // can strike the same Swarmer in one call.
                        if (ImpactedObject.GetType() == typeof(Swarmer))
                        {
                            ImpactedObject.HandleImpact(_ShieldComponents[i]);
                            _ShieldComponents[i].Visible = false;
                        }
                    }
                }
            }
        }
    }
}
