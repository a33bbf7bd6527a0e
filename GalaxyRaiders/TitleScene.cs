/*
 * The attract screen draws the background and title, keeps the start strip updating, and shows
 * three leaderboard dialogs one at a time. Reset repopulates the all-time board and opens with the
 * board matching Owner.BestLeaderboard, which the name-entry scene sets. It then clears that
 * field, so the choice applies only to the first Reset after an entry. Each Update advances the
 * board on show; when that board reports Closed and no credit is allocated, the next one in the
 * array is activated, wrapping after the last. The start strip's close handler picks the next
 * scene by button label, and Back exits the game while the scene is running.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using TelleFen;
using Tellenex.ArcadeCollection;

namespace GalaxyRaiders
{
	/// <summary>
	/// The cabinet's attract screen: the start strip, and the leaderboards taking turns while no credit is allocated.
	/// </summary>
	public class TitleScene : RaidersSceneBase
	{
		private const int MaximumCredit = 1;

		private Background _Background;
		private StartScreenDialog _StartScreen;
		private RaidersLeaderboardDialog[] _Boards;
		private int _BoardIndex;

		public TitleScene(Raiders Owner) : base(Owner)
		{
			_Background = new Background(this);
			_StartScreen = new StartScreenDialog(this, new Vector2(0, Constants.ScreenHeight), HandleStartScreenClose, MaximumCredit, StartScreenDialog.DisplayStyle.Stack);
			// The array order is the cycle order: local, this month, then all time.
			_Boards = new RaidersLeaderboardDialog[] {
				new LocalLeaderboardDialog(this, null, Owner.Leaderboards[LocalLeaderboardDialog.Name]),
				new ThisMonthLeaderboardDialog(this, null, Owner.Leaderboards[ThisMonthLeaderboardDialog.Name]),
				new RaidersLeaderboardDialog(this, null, Owner.Leaderboards["AllTimeBest"]) };
			_BoardIndex = 0;
		}

		public override void CompleteInitialization()
		{
			_StartScreen.CreditManager = Owner.CreditManager;
			_StartScreen.Initialize(TextureHandler.Textures["BG_Nebula"], TextureHandler.Textures["LACC_Button"], TextureHandler.Textures["LACC_OptionsLogo"], Font);
			_StartScreen.SetButtonTouchSound("LACC_Button");

			_Boards[0].Initialize(Font);
			_Boards[1].Initialize(Font);
			// Only the all-time dialog is given a title here.
			_Boards[2].Initialize(Font, "All Time Best");
			// NameEntryScene shows this message in a Ranked caption when a score reaches the
			// all-time board.
			Owner.Leaderboards["AllTimeBest"].RankedMessage = "You're in the all time best!";
			Owner.Leaderboards["AllTimeBest"].Populate();

			base.CompleteInitialization();
		}

		public override void Reset()
		{
			_Background.Reset();
			Owner.Leaderboards["AllTimeBest"].Populate();
			_StartScreen.Activate();

			// Start with the best board the last entry reached, if any
			_BoardIndex = 0;
			for (int i = 0; i < _Boards.Length; i++)
			{
				_Boards[i].Reset();
				// When no board matches, including when BestLeaderboard is null, the index stays 0
				// and the local board opens.
				if (_Boards[i].IsBestLeaderboard(Owner.BestLeaderboard))
					_BoardIndex = i;
			}
			Owner.BestLeaderboard = null;
			_Boards[_BoardIndex].Activate();

			base.Reset();
		}

		public override void Update(GameTime gameTime)
		{
			_Background.Update();
			_StartScreen.Update();

			// The boards take turns until a credit is allocated
			bool CreditAllocated = Owner.CreditManager.AllocatedCredits > 0;
			// Each board dialog is told whether a credit is allocated, and cycling stops while one
			// is.
			_Boards[_BoardIndex].Update(CreditAllocated);
			if (_Boards[_BoardIndex].State == Dialog.DialogState.Closed && !CreditAllocated)
			{
				// Wraps after the last board; from index 2 it returns to 0.
				_BoardIndex = (_BoardIndex + 1) % _Boards.Length;
				_Boards[_BoardIndex].Activate();
			}

			// Back leaves the game
			if (Input.BackButtonTapped && Status == SceneStatus.Running)
				Game.Exit();

			base.Update(gameTime);
		}

		public override void Draw(GameTime gameTime)
		{
			SpriteRenderer.Begin(SpriteSortMode.FrontToBack, BlendState.AlphaBlend);
			_Background.Draw(0);
			RenderText("Galaxy Raiders", new Vector2(Constants.ScreenWidth / 2f, 120f), Color.White, TextAlignment.Centre, 2f, 0.5f);
			SpriteRenderer.End();

			_Boards[_BoardIndex].Draw();
			_StartScreen.Draw();

			base.Draw(gameTime);
		}

		private void HandleStartScreenClose(string ButtonPressed)
		{
			// Labels other than these two leave the scene running.
			if (ButtonPressed == "Start")
				StartExit("IntroScene");
			else if (ButtonPressed == "Options & Info")
				StartExit("OptionsScene");
		}
	}
}
