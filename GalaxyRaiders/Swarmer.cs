/*
 * One enemy in the swarm. SetTypeAndSwarmPosition gives it a type, texture and grid slot, and
 * while AttachedToSwarm it follows the cell position it is given. When hit, it resets and reports
 * to the gameplay scene, and SetToRegenerate starts a countdown that Update runs down while it is
 * hidden. PrepareForStorage and RecoverFromRestore save and reload its fields under matching keys.
 */
using System;
using Microsoft.Xna.Framework;
using TelleFen;

namespace GalaxyRaiders
{
	public class Swarmer : MobileObject
	{
		private const int RenderLayer = 2;
		private const int FrameRate = 2;

		public const int TypeCount = 8;
		public const int SingleFrameWidth = 32;
		public const int DeathParticles = 25;
		public const int DeathParticleMinLife = 4;
		public const int DeathParticleMaxLife = 10;

		public const float SpeedBase = 5.5f;
		public const float SpeedMod = 0.15f;
		public const float SpeedMax = 10.0f;

		private int _TypeIndex;
		private Vector2 _PositionInSwarm;
		private bool _CanRegenerate;
		private int _UpdatesUntilRegeneration;
		private int _AnimationTicker;

		public int SwarmRow { get; set; }

		public int SwarmCell { get; set; }

		public bool AttachedToSwarm { get; set; }

		public AttackPath LastAttackPath { get; set; }

		public Vector2 GunPosition {
			get { return new Vector2(0.0f, FrameSize.Y / 2.0f); }
		}

		public bool CanLeadFormation {
			get { return _TypeIndex > 0; }
		}

		/// <summary>
		/// True once a hidden swarmer marked by SetToRegenerate has counted down to 0.
		/// </summary>
		public bool ReadyToRegenerate {
			get { return (!Visible && _CanRegenerate && (_UpdatesUntilRegeneration < 1)); }
		}

		/// <summary>
		/// The base score of 50 doubles for any type above 0 and again in row 0, so a type 2
		/// swarmer in row 0 scores 200.
		/// </summary>
		public int BaseScoreForKill {
			get { 
				int score = 50;

				if (_TypeIndex > 0)
					score *= 2;
				if (SwarmRow < 1)
					score *= 2;

				return score;
			}
		}

		public Vector2 SwarmCellPosition {
			get {
				return _PositionInSwarm;
			}

			set {
				_PositionInSwarm = value;
				if (AttachedToSwarm)
					Position = value;
			}
		}

		public Swarmer(RaidersSceneBase Owner, string ObjectName) : base(Owner, ObjectName, "Tellenex_Raiders_GameState") 
		{
			// The value -1 marks row, cell and type as unset until SetTypeAndSwarmPosition runs.
			SwarmRow = -1;
			SwarmCell = -1;
			_TypeIndex = -1;
			_PositionInSwarm = Vector2.Zero;
			_AnimationTicker = 0;
		}

		// UPDATE
		public override void Update()
		{
			// The countdown runs only while hidden and stops at 0.
			if (!Visible && _CanRegenerate)
				_UpdatesUntilRegeneration = Math.Max(0, _UpdatesUntilRegeneration - 1);

			// With FrameRate 2, the frame advances on every second update and wraps to 0 at
			// LastFrame.
			if (++_AnimationTicker % FrameRate < 1)
				FrameNo = (FrameNo + 1) % LastFrame;

			base.Update();
		}

		// STATE
		public override void PrepareForStorage()
		{
			base.PrepareForStorage();

			AddStoredSetting("Type", _TypeIndex);
			AddStoredSetting("XPos", _PositionInSwarm.X);
			AddStoredSetting("YPos", _PositionInSwarm.Y);
			AddStoredSetting("Regen", _CanRegenerate);
			AddStoredSetting("RegenUD", _UpdatesUntilRegeneration);
			AddStoredSetting("Row", SwarmRow);
			AddStoredSetting("Cell", SwarmCell);
			AddStoredSetting("Attached", AttachedToSwarm);
		}

		public override void RecoverFromRestore()
		{
			base.RecoverFromRestore();

			_TypeIndex = GetStoredSetting<Int32>("Type");
			_PositionInSwarm.X = GetStoredSetting<float>("XPos");
			_PositionInSwarm.Y = GetStoredSetting<float>("YPos");
			_CanRegenerate = GetStoredSetting<bool>("Regen");
			_UpdatesUntilRegeneration = GetStoredSetting<Int32>("RegenUD");
			SwarmRow = GetStoredSetting<Int32>("Row");
			SwarmCell = GetStoredSetting<Int32>("Cell");
			AttachedToSwarm = GetStoredSetting<bool>("Attached");

			// Texture and collision area are not stored, so they are rebuilt from the restored
			// type.
			SetTexture("Swarmer"+_TypeIndex, SingleFrameWidth, TextureHandler.Textures["Swarmer"+_TypeIndex].Bounds.Height, RenderLayer);
			SetCollisionArea(new Rectangle(4, 0, 24, _FrameSize.Y));
		}

		// COLLISION
		public override void HandleImpact(CollidableObject ImpactedObject)
		{
			// The swarmer resets before the gameplay scene is told, and the scene also learns
			// whether a bullet hit it.
			Reset();
			AudioHandler.PlaySound("SwarmerDeath");

			if (_Owner.GetType() == typeof(GameplayScene))
				((GameplayScene)_Owner).HandleSwarmerDeath(this, ImpactedObject.GetType() == typeof(Bullet));

			base.HandleImpact(ImpactedObject);
		}

		// CONTROL
		public void SetTypeAndSwarmPosition(int TypeIndex, int Row, int Cell)
		{
			Depth = 0.5f;
			FrameNo = 0;

			SetTexture("Swarmer" + TypeIndex, SingleFrameWidth, TextureHandler.Textures["Swarmer" + TypeIndex].Bounds.Height, RenderLayer);
			// The collision area trims 4 pixels from each side of the 32 pixel frame.
			SetCollisionArea(new Rectangle(4, 0, 24, _FrameSize.Y));
				
			_TypeIndex = TypeIndex;
			SwarmRow = Row;
			SwarmCell = Cell;
			LastAttackPath = null;
			Visible = true;
			Active = true;
			AttachedToSwarm = true;
			_CanRegenerate = false;
		}

		public void SetToRegenerate(int UpdatesBeforeRegeneration)
		{
			_CanRegenerate = true;
			_UpdatesUntilRegeneration = UpdatesBeforeRegeneration;
		}

		public void ExitBossStage(float BossX)
		{
			_CanRegenerate = false;
			_UpdatesUntilRegeneration = 0;

			if (Active)
			{
				// Sends an active swarmer sideways, away from the boss, at top speed. A swarmer
				// level with the boss's X picks a random side.
				Velocity.X = Math.Sign(Position.X - BossX) * SpeedMax;
				if (Velocity.X == 0) 
					Velocity.X = Utility.GetNextRandomSign() * SpeedMax;
			}
		}
	}
}
