/*
 * Runs a bonus ship that crosses the screen at a fixed height from a random side. It animates each
 * update, sounds every fifteen updates, and resets when it leaves by the far edge or is hit.
 * Activate needs the owner to be a GameplayScene, and the sound counter survives save and restore.
 */
using Microsoft.Xna.Framework;
using System;
using TelleFen;

namespace GalaxyRaiders
{
    public class BonusShip : MobileObject
    {
		private const int RenderLayer = 2;
		private const int FrameWidth = 32;
		private const int SoundCueUpdates = 15;
		private const float YPosition = 75;
		public const int ScoreBase = 1500;
		public const int ScoreMod = 250;
		public const float SpeedBase = 3;
		public const float SpeedMod = 0.1F;
		public const float SpeedMax = 6;
		public int UpdatesNextSoundCue;

		public BonusShip(RaidersSceneBase Owner): base(Owner, "BonusShip", "Tellenex_Raiders_GameState"){}

		public void Initialize()
		{
			SetTexture("BonusShip", FrameWidth, TextureHandler.Textures["BonusShip"].Bounds.Height, RenderLayer);

			Depth = 0.5F;
			SetCollisionArea(new Rectangle(0, 0, _FrameSize.X, _FrameSize.Y));
			Position.Y = YPosition;
		}

		public override void Update()
		{
			if (Active)
			{
				FrameNo = (FrameNo + 1) % LastFrame;
				// The counter goes 1 through 14 and then wraps to 0, so after Reset the first
				// sound plays on the fifteenth update.
				UpdatesNextSoundCue = (UpdatesNextSoundCue + 1) % SoundCueUpdates;
				if (UpdatesNextSoundCue < 1)
				{
					AudioHandler.PlaySound("BonusShip");
				}
				// Only the edge the ship is heading toward counts, so its start position of
				// exactly minus one frame width does not trigger an immediate reset.
				if (Position.X > Constants.ScreenWidth + _FrameSize.X && Math.Sign(Velocity.X) > 0
						|| Position.X < - _FrameSize.X && Math.Sign(Velocity.X) < 0)
				{
					Reset();
				}
			}

			base.Update();
		}

		public override void PrepareForStorage()
		{
			base.PrepareForStorage();

			AddStoredSetting("SoundUD", UpdatesNextSoundCue);
		}

		public override void RecoverFromRestore()
		{
			base.RecoverFromRestore();

			UpdatesNextSoundCue = GetStoredSetting<int>("SoundUD");
		}

		public override void HandleImpact(CollidableObject ImpactedObject)
		{
			Reset();
			AudioHandler.PlaySound("SwarmerDeath");
			if (_Owner.GetType() == typeof(GameplayScene))
				((GameplayScene)_Owner).HandleCarrierDeath();

			base.HandleImpact(ImpactedObject);
        }

        public void Activate()
        {
			int Direction = Utility.GetNextRandomSign();
			// With Direction 1 the ship starts one frame width left of the screen and moves right;
			// with -1 it starts one frame width past the right edge and moves left.
			Position.X = Constants.ScreenWidth / 2f - (Constants.ScreenWidth / 2f + _FrameSize.X) * Direction;
			Velocity.X = ((GameplayScene)_Owner).CurrentGame.BonusShipSpeed * Direction;
			Active = true;
			Visible = true;
		}

        public override void Reset()
        {
			UpdatesNextSoundCue = 0;
			base.Reset();
		}
    }
}
