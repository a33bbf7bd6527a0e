/*
 * Sets up the Raiders game. Initialize loads fonts and asset reference lists, configures credits,
 * registers three leaderboards, two services and six scenes, and sets scene manager display
 * options. It then hands control to the base Initialize with the loading scene, while
 * StartingSceneName names the title scene.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Tellenex.ArcadeCollection;
using TelleFen;

namespace GalaxyRaiders
{
    public class Raiders: ArcadeGame
    {
		public const string GameNamespace = "LAC_Raiders";
		public const int LeaderboardLines = 10;

		/// <summary>
		/// The best board the last name entry reached; the title shows it first.
		/// </summary>
		public Leaderboard BestLeaderboard;

		public Raiders():base(DisplayOrientation.Portrait){}

		protected override void Initialize()
		{
			DiagnosticFont = Content.Load<SpriteFont>("Fonts\\KongText");
			StartingSceneName = "TitleScene";
			PreInitialize("Content\\Text Files\\References\\Textures.txt", "Content\\Text Files\\References\\SoundEffects.txt", "Content\\Text Files\\References\\MusicTracks.txt");

			InitializeCreditManager(GameNamespace, new Guid("00000000-0000-0000-0000-000000000001"), new Guid("00000000-0000-0000-0000-000000000002"));

			// The all-time and monthly boards share one pair of ids, and all three boards are
			// sized by LeaderboardLines.
			Leaderboards.Add("LocalBest", new Leaderboard(GameNamespace, Guid.Empty, Guid.Empty, "Raiders_LocalBoard", LeaderboardLines, LeaderboardLines));
			Leaderboards.Add("AllTimeBest", new Leaderboard(GameNamespace, new Guid("00000000-0000-0000-0000-000000000003"), new Guid("00000000-0000-0000-0000-000000000004"), "Raiders_AllTimeBoard", LeaderboardLines, LeaderboardLines));
			Leaderboard Monthly = new Leaderboard(GameNamespace, new Guid("00000000-0000-0000-0000-000000000003"), new Guid("00000000-0000-0000-0000-000000000004"), "Raiders_ThisMonthBoard", LeaderboardLines, LeaderboardLines);
			// The cutoff is the first day of the current local month and is fixed when Initialize
			// runs, so a session running past the month's end keeps the old cutoff.
			Monthly.CutoffDate = new DateTime(DateTime.Now.Year, DateTime.Now.Month, 1);
			Leaderboards.Add("ThisMonthsBest", Monthly);

			Services.AddService(typeof(Configuration), new Configuration());
			Services.AddService(typeof(GameData), new GameData());

			SceneManager.AddScene("LoadingScene", new LoadingScene(this, Content.Load<Texture2D>("Textures\\_Compiled\\TellenexLogo"), Content.Load<Texture2D>("Textures\\_Compiled\\LoadSpinner")));
			SceneManager.AddScene("TitleScene", new TitleScene(this));
			SceneManager.AddScene("IntroScene", new IntroScene(this));
			SceneManager.AddScene("GameplayScene", new GameplayScene(this));
			SceneManager.AddScene("OptionsScene", new OptionsScene(this));
			SceneManager.AddScene("NameEntryScene", new NameEntryScene(this));

			SceneManager.DisplayDiagnostics = false;
			SceneManager.SetFont("Fonts\\KongText");
			SceneManager.SetFader(TextureHandler.WhitePixel, Color.Black);

			// These two calls replace the default font set just above, for the loading and options
			// scenes only.
			SceneManager.SetFont("LoadingScene", "_Tellenex Arcade\\Neuropol");
			SceneManager.SetFont("OptionsScene", "_Tellenex Arcade\\Neuropol");

			// This runs last, after every scene, service and leaderboard is registered.
			Initialize("LoadingScene", false);
		}
	}
}
