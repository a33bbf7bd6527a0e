/*
 * Falling power-up pod whose power is stored as its sprite frame. Initialize sets the texture and
 * collision box and must run before use. Activate picks a power, places the pod and drops it;
 * Update recycles it once it is off the bottom of the screen. HandleImpact recycles it, plays a
 * sound and hands the power to a GameplayScene owner.
 */
using Microsoft.Xna.Framework;
using TelleFen;

namespace GalaxyRaiders
{
    public class BonusPod : MobileObject
    {
        #region Constants and Internal Typing

        private const int RenderLayer = 2;

        public enum PowerType
        {
            AddShield  = 0,
            AddBullet  = 1,
            FreezeTime = 2
        }

        private const int FrameWidth = 40;

        public const float SpeedBase = 8.0f;
        public const float SpeedMod = 0.2f;
        public const float SpeedMax = 12.0f;

        #endregion

        /// <summary>
        /// The power is the sprite frame index cast to the enum, so frame 0 is AddShield, 1 is
        /// AddBullet and 2 is FreezeTime; the enum values must stay in step with the frame order.
        /// </summary>
        public PowerType Power { get { return (PowerType)FrameNo; } }

        public BonusPod(RaidersSceneBase Owner)
            : base(Owner, "BonusPod", "Tellenex_Raiders_GameState")
        {
        }

        public void Initialize()
        {
            SetTexture("BonusPod", FrameWidth, TextureHandler.Textures["BonusPod"].Bounds.Height, RenderLayer);

            Depth = 0.5F;
            SetCollisionArea(new Rectangle(0, 0, this._FrameSize.X, this._FrameSize.Y));

            Reset();
        }

        public override void Update()
        {
            // The pod is recycled only after it drops a full frame height below the screen bottom,
            // so it has left view before it vanishes.
            if (Active && Position.Y > (Constants.ScreenHeight + _FrameSize.Y)) { Reset(); }

            base.Update();
        }

        public void Activate(Vector2 Location, float DropSpeed, bool CanBeBullet, bool CanBeShield)
        {
            // The +1 keeps bullet-only results off frame 0 (AddShield), and the *2 keeps
            // shield-only results off frame 1 (AddBullet). FreezeTime stays possible in every
            // branch and is forced when neither power is allowed.
            if (CanBeBullet && CanBeShield)
                FrameNo = Utility.GetNextRandom(3);
            
            else if (CanBeBullet)
                FrameNo = Utility.GetNextRandom(2) + 1;
            
            else if (CanBeShield)
                FrameNo = Utility.GetNextRandom(2) * 2;
            
            else
                FrameNo = 2;

            Position = Location;
            Velocity.Y = DropSpeed;

            Active = true;
            Visible = true;
        }

        public override void HandleImpact(CollidableObject ImpactedObject)
        {
            Reset();

            AudioHandler.PlaySound("PodGet");

            // This is an exact type match, so an owner that is a subclass of GameplayScene would
            // not receive the power.
            if (_Owner.GetType() == typeof(GameplayScene))
            { ((GameplayScene)_Owner).HandleBonusCollection(Power); }

            base.HandleImpact(ImpactedObject);
        }
    }
}
