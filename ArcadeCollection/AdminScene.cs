namespace Tellenex.ArcadeCollection
{
	using System;
	using System.Collections.Generic;
	using Microsoft.Xna.Framework;
	using Microsoft.Xna.Framework.Graphics;
	using TelleFen;

	/// <summary>
	/// Draws a full-screen background with a centred logo, then hosts named dialogs. At most one
	/// dialog runs at a time, and it is updated and drawn every frame.
	/// </summary>
	public class AdminScene : Scene
	{
		/// <summary>
		/// Background texture for this scene
		/// </summary>
		private Texture2D _BackgroundSource;

		/// <summary>
		/// Background tint for this scene
		/// </summary>
		private Color _BackgroundTint;

		/// <summary>
		/// Logo texture for this scene
		/// </summary>
		private Texture2D _LogoSource;

		/// <summary>
		/// Collection of dialogs handled by this scene
		/// </summary>
		protected Dictionary<string, Dialog> _Dialogs;

		/// <summary>
		/// The name of the current dialog. May be empty.
		/// </summary>
		protected string _RunningDialog;
		protected string _ExitScene;

		/// <summary>
		/// Using a normal property for this value, because of costs with 'raw' casting
		/// all over the place, and explicitly setting up a ArcadeGame type object for
		/// this scene
		/// </summary>
		public CreditHandler CreditManager
		{
			// The cast holds because the constructor only accepts an ArcadeGame. The value is null
			// until ArcadeGame.InitializeCreditManager has run.
			get { return ((ArcadeGame)_Owner).CreditManager; }
		}

		/// <summary>
		/// Gets or sets the background image source.
		/// </summary>
		/// <value>The background source.</value>
		public Texture2D BackgroundSource { set { _BackgroundSource = value; } }

		/// <summary>
		/// Gets or sets the background tint.
		/// </summary>
		/// <value>The background tint.</value>
		public Color BackgroundTint { set { _BackgroundTint = value; } }

		/// <summary>
		/// Gets or sets the logo source.
		/// </summary>
		/// <value>The logo source.</value>
		public Texture2D LogoSource { set { _LogoSource = value; } }

		/// <summary>
		/// Gets or sets the name of the exit scene.
		/// </summary>
		/// <value>The name of the exit scene.</value>
		public string ExitScene { set { _ExitScene = value; } }

		/// <summary>
		/// Gets or sets the name of the initial dialog.
		/// </summary>
		/// <value>The name of the initial dialog.</value>
		public string InitialDialog { get; set; }

		/// <summary>
		/// Initializes a new instance of the <see cref="AdminScene"/> class.
		/// </summary>
		/// <param name="Owner">The game that owns this scene.</param>
		public AdminScene(ArcadeGame Owner)
			: base(Owner, true, true)
		{
			_Dialogs = new Dictionary<string, Dialog>();
			_RunningDialog = "";
			_ExitScene = "";

			InitialDialog = "";
		}

		public override void Update(GameTime gameTime)
		{
			// An empty name means no dialog is running. A non-empty name is always a key, because
			// only ActivateDialog sets it, after checking the key.
			if (!string.IsNullOrEmpty(_RunningDialog))
			{
				_Dialogs[_RunningDialog].Update();
			}

			base.Update(gameTime);
		}

		public override void Draw(GameTime gameTime)
		{
			 base.SpriteRenderer.Begin(SpriteSortMode.BackToFront, BlendState.AlphaBlend);
			 base.SpriteRenderer.Draw(
			 	_BackgroundSource,
			 	new Rectangle(0, 0, Constants.ScreenWidth, Constants.ScreenHeight),
			 	null,
			 	_BackgroundTint,
			 	0,
			 	Vector2.Zero,
			 	SpriteEffects.None,
			 	0.4f);
			
			 // Drawn at depth 0, so BackToFront sorting puts it over the background at 0.4.
			 // Centring example: (800 - 200) / 2 = 300 for an 800-wide screen and a 200-wide logo.
			 base.SpriteRenderer.Draw(_LogoSource,
			 	new Vector2(
			 		Constants.ScreenWidth - _LogoSource.Width,
			 		Constants.ScreenHeight - _LogoSource.Height) / 2f,
			 	Color.LightGray);
			 base.SpriteRenderer.End();

			// Drawn after End, so the dialog sits over the background and logo.
			if (!String.IsNullOrEmpty(_RunningDialog))
			{
				_Dialogs[_RunningDialog].Draw();
			}

			base.Draw(gameTime);
		}

		public override void Reset()
		{
			foreach (var d in _Dialogs)
			{
				d.Value.Reset();
			}

			// Dialogs are reset first, then the initial one is activated. An empty or unknown
			// initial name leaves the previous running name in place.
			ActivateDialog(InitialDialog);
			base.Reset();
		}

		public void AddDialog(string Name, Dialog ToAdd)
		{
			AddDialog(Name, ToAdd, false);
		}

		public void AddDialog(string Name, Dialog ToAdd, bool StartActive)
		{
			// Dictionary.Add throws ArgumentException on a duplicate name. If several dialogs
			// start active, the last one added wins.
			_Dialogs.Add(Name, ToAdd);

			if (StartActive)
			{
				InitialDialog = Name;
			}
		}

		/// <summary>
		/// Activates the named dialog
		/// </summary>
		/// <param name="Name">Name of dialog to activate</param>
		protected void ActivateDialog(string Name)
		{
			if (_Dialogs.ContainsKey(Name))
			{
				_Dialogs[Name].Activate();
				_RunningDialog = Name;
			}
		}
	}
}
