/*
 * Pooled projectile with a fading trail of five sprites. Activate places it, sets its velocity and
 * shooter, and lays the trail out in a line. Each Update moves it, recycles it once it leaves the
 * screen, and shifts every trail sprite into its predecessor's old position. Draw paints the trail
 * under the bullet. The storage overrides save only the trail length and the shooter, and colours
 * and positions are rebuilt on restore.
 */
using System;
using Microsoft.Xna.Framework;
using TelleFen;

namespace GalaxyRaiders
{
    public class Bullet : MobileObject
    {
        #region Constants and Internal Typing

        private const int RenderLayer = 2;
        private const int BloomRenderLayer = 3;

        public enum Shooter
        {
            Nobody = 0,
            Player = 1,
            Enemy = 2
        }

        private const int TrailComponentCount = 5;
        private const float TrailOffset = 2.0f;
        /// <summary>
        /// Each trail sprite gets 0.8 of the previous sprite's fade and scale, so relative to the
        /// first the five run 1, 0.8, 0.64, 0.512 and 0.4096.
        /// </summary>
        private const float TrailReducer = 0.8f;

        public const int MaximumOnScreen = 30;
        public const float Speed = 12.0f;

        #endregion

        private DrawableObject[] _Trail;
        /// <summary>
        /// Number of trail sprites drawn. Activate sets it to 1 and each Update adds one up to
        /// TrailComponentCount, so the full trail grows in over four updates.
        /// </summary>
        private int _VisibleTrailComponents;

        public Shooter FiredBy;

        public Bullet(RaidersSceneBase Owner, int Index)
            : base(Owner, "Bullet" + Index, "Tellenex_Raiders_GameState")
        {
            _Trail = new DrawableObject[TrailComponentCount];

            for (int Ind = 0; Ind < TrailComponentCount; Ind++)
            {
                _Trail[Ind] = new DrawableObject(Owner);
            }
        }

        public void Initialize()
        {
            SetTexture("Bullet", RenderLayer);
            
            Depth = 0.5F;
            SetCollisionArea(new Rectangle(0, 0, FrameSize.X, FrameSize.Y));

            for (int Ind = 0; Ind < TrailComponentCount; Ind++)
            {
                _Trail[Ind].SetTexture("BulletBloom", BloomRenderLayer);
                _Trail[Ind].Depth = 0.5f;
            }

            Reset();
        }

        public override void Update()
        {
            if (!(new Rectangle(0, 0, Constants.ScreenWidth,  Constants.ScreenHeight).Contains((int)Position.X, (int)Position.Y))) 
                Reset();
                
            base.Update();
	
            // Shifting from the tail forward lets each sprite take its predecessor's old position
            // before that position is overwritten, so the trail traces where the bullet was on
            // earlier updates.
            for (int i = (TrailComponentCount - 1); i > 0; i--)
            { _Trail[i].Position = _Trail[i - 1].Position; }

            _Trail[0].Position = Position;
            
            _VisibleTrailComponents = Math.Min(++_VisibleTrailComponents, TrailComponentCount);
        }

        public override void Draw(int LayerIndex)
        {
            // The trail is drawn first so the bullet itself is painted over it.
            for (int Ind = 0; Ind < _VisibleTrailComponents; Ind++) 
            { _Trail[Ind].Draw(LayerIndex); }
 
            base.Draw(LayerIndex);
        }

        public void Activate(Vector2 Location, Vector2 Speed, Shooter ShotBy)
        {
            Position = Location;
            Velocity = Speed;
            FiredBy = ShotBy;
        
            _VisibleTrailComponents = 1;
            SetColourAndTrailPositions();
            
            Visible = true;
            Active = true;
        }

        #region Save and Restore

        public override void Reset()
        {
            this.FiredBy = Shooter.Nobody;
            
            // Only the sprites counted as visible are hidden; Draw never reads past that count.
            for (int Ind = 0; Ind < _VisibleTrailComponents; Ind++)
            {
                _Trail[Ind].Visible = false;
            }

            base.Reset();
        }

        public override void PrepareForStorage()
        {
            base.PrepareForStorage();

            AddStoredSetting("TrailVis", _VisibleTrailComponents);
            AddStoredSetting("FiredBy", Convert.ToInt32(FiredBy));
        }

        public override void RecoverFromRestore()
        {
            base.RecoverFromRestore();

            _VisibleTrailComponents = GetStoredSetting<int>("TrailVis");
            FiredBy = (Shooter)GetStoredSetting<int>("FiredBy");

            // Trail positions, fades and scales are not stored, so a visible bullet rebuilds them
            // from its restored position, velocity and shooter.
            if (Visible) 
            { SetColourAndTrailPositions(); }
        }
    
        #endregion 
        #region Impact Handling

        public override void HandleImpact(CollidableObject ImpactedObject)
        {
            Reset();
            base.HandleImpact(ImpactedObject);
        }

        private void SetColourAndTrailPositions()
        {
            // Anything not fired by the player, including Nobody, is coloured red.
            if (FiredBy == Shooter.Player)
            {
                Fade = Color.Green;
            }
            else
            {
                Fade = Color.Red;
            }

            _Trail[0].Position = this.Position;
            _Trail[0].Fade = Fade;
            _Trail[0].Visible = true;

            for (int Ind = 1; Ind < TrailComponentCount; Ind++)
            {
                _Trail[Ind].Fade = _Trail[Ind - 1].Fade * TrailReducer;
                _Trail[Ind].Scale = _Trail[Ind - 1].Scale * TrailReducer;

                _Trail[Ind].Position.X = _Trail[Ind - 1].Position.X;
                // Sprites stack 2 pixels apart in the direction of the sign of Velocity.Y. With
                // zero vertical speed the sign is 0, so every sprite sits on the bullet's own
                // position.
                _Trail[Ind].Position.Y = _Trail[Ind - 1].Position.Y + (TrailOffset * Math.Sign(Velocity.Y));
                _Trail[Ind].Visible = true;
            }
        }

        #endregion
    }
}
