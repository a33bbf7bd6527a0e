/*
 * Plays the launch sequence before gameplay: the ship starts above the planet and accelerates
 * upward with a flame trail. Once it is off the top of the screen, the scene deactivates the trail
 * and hands over to "GameplayScene". CompleteInitialization must run before Reset, which uses the
 * player's frame size to place the emitter whose index Update then moves.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using TelleFen;

namespace GalaxyRaiders
{
	public class IntroScene : RaidersSceneBase
	{
		private const int LayerCount = 5;

		private Background _Background;
		private MobileObject _Player;
		private DrawableObject _Planet;
		private ParticleHandler _Particles;
		private int _SystemIndex;

		public IntroScene(Raiders Owner) : base(Owner)
		{
			_Particles = new ParticleHandler(this);
			_SystemIndex = -1;

			_Background = new Background(this);
			_Player = new Player(this, "");
		}

		public override void CompleteInitialization()
		{
			_Background.Reset();

			_Player = new MobileObject(this);
			_Player.SetTexture("Player", 4);
			_Player.Depth = 0.5f;
			_Player.Visible = true;
			_Player.Active = true;

			_Planet = new DrawableObject(this);
			_Planet.SetTexture("Planet", 2);
			_Planet.Depth = 0.05f;
			_Planet.Position = new Vector2(Constants.ScreenWidth / 2f, Constants.ScreenHeight - (TextureHandler.Textures["Planet"].Bounds.Height / 2f));
			_Planet.Visible = true;

			base.CompleteInitialization();
		}

		public override void Update(GameTime gameTime)
		{
			_Particles.Update();

			_Background.Update();

			_Player.Update();
			// The ship counts as gone once it is more than one frame height above the top edge.
			if (_Player.Position.Y < -_Player.FrameSize.Y)
			{
				_Particles.DeactivateEmitter(_SystemIndex);
				((SceneHandler)Game.Services.GetService(typeof(SceneHandler))).ActivateScene("GameplayScene");
			}

			// Y grows downward, so upward speed grows by Player.VelocityIncrease each update until
			// it reaches 5.
			_Player.Velocity.Y = Math.Max(-5f, _Player.Velocity.Y - Player.VelocityIncrease);

			// The flame follows a point half a frame below the ship and points along PiOver2,
			// which is downward on screen.
			_Particles.UpdatePositionAndDirection(_SystemIndex, _Player.Position + new Vector2(0f, _Player.FrameSize.Y / 2f), MathHelper.PiOver2);

			base.Update(gameTime);
		}

		public override void Draw(GameTime gameTime)
		{
			for (int i = 0; i < LayerCount; i++)
			{
				// Layers 1 and 3 blend additively, and each layer gets its own batch so the blend
				// state can change between layers.
				if (i == 1 || i == 3)
					SpriteRenderer.Begin(SpriteSortMode.FrontToBack, BlendState.Additive);
				else
					SpriteRenderer.Begin(SpriteSortMode.FrontToBack, BlendState.AlphaBlend);

				_Background.Draw(i);

				_Player.Draw(i);

				_Planet.Draw(i);

				_Particles.Draw(i);

				// The caption draws only in the last layer, centred by using half of each measured
				// string as the origin.
				if (i == LayerCount - 1)
				{
					SpriteRenderer.DrawString(Font, "Blast Off to", new Vector2(Constants.ScreenWidth, Constants.ScreenHeight) / 2f, Color.White, 0f, Font.MeasureString("Blast Off to") / 2f, 1f, SpriteEffects.None, 0.95f);
					SpriteRenderer.DrawString(Font, "Save Us from the Enemy!", new Vector2(Constants.ScreenWidth / 2f, Constants.ScreenHeight / 2f + 20f), Color.White, 0f, Font.MeasureString("Save Us from the Enemy!") / 2f, 1f, SpriteEffects.None, 0.95f);
				}


				SpriteRenderer.End();
			}
			base.Draw(gameTime);
		}

		public override void Reset()
		{
			_Player.Position.X = Constants.ScreenWidth / 2f;
			_Player.Position.Y = Constants.ScreenHeight - (TextureHandler.Textures["Planet"].Bounds.Height);
			_Player.Velocity.Y = 0;

			_SystemIndex = _Particles.InitiateFlameBurst("FX_Fireball", 3, 5, _Player.Position + new Vector2(0f, _Player.FrameSize.Y / 2f), MathHelper.PiOver2, true);

			AudioHandler.PlaySound("Blastoff");

			base.Reset();
		}

		protected override void CompleteDeactivation()
		{
			// A credit is used up when the scene closes, unless the game is in free play.
			if (!Owner.CreditManager.Freeplay)
				Owner.CreditManager.UpdateUsedCredit();

			base.CompleteDeactivation();
		}
	}
}
