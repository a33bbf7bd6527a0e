/*
 * The scene lets the player spell three initials with Down, Up and OK buttons, then files the
 * current game's score under them on each leaderboard the score ranks on. Reset checks the boards
 * from widest to narrowest, keeps those where BoardRank is not -1, and writes their messages into
 * the Ranked captions from the top down. Button presses go to HandleButtonTouch, which cycles a
 * letter index and appends the chosen letter. After the third letter it closes the dialog, whose
 * close handler HandleEntryClose adds the entries, records the best board for the title scene and
 * exits to TitleScene. CompleteInitialization must run before Reset, because Reset writes captions
 * that CompleteInitialization creates.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using TelleFen;
using Tellenex.ArcadeCollection;

namespace GalaxyRaiders
{
	/// <summary>
	/// After a game whose score ranks on a board, the player enters three initials for each board the score reaches.
	/// </summary>
	public class NameEntryScene : RaidersSceneBase
	{
		private const string Letters = "ABCDEFGHIJKLMNOPQRSTUVWXYZ";
		private const int InitialsLength = 3;

		// The boards from the widest to the narrowest: the first one the score reaches is the best.
		private static readonly string[] BoardsByStanding = { "AllTimeBest", "ThisMonthsBest", "LocalBest" };

		private Background _Background;
		private DialogBase _Entry;
		private List<Leaderboard> _RankedBoards;
		private string _Initials;
		private int _LetterIndex;

		public NameEntryScene(Raiders Owner) : base(Owner)
		{
			_Background = new Background(this);
			_Entry = new DialogBase(this, HandleEntryClose);
			_RankedBoards = new List<Leaderboard>();
		}

		public override void CompleteInitialization()
		{
			Texture2D ButtonSource = TextureHandler.Textures["LACC_Button"];

			_Entry.AddCaption("Title", Font, "Enter Your Initials", new Vector2(Constants.ScreenWidth / 2f, 200f), Color.White, 1f, 0.5f, DialogText.Alignment.Centre, true);
			// Makes one caption slot per board, named Ranked0, Ranked1 and so on, stacked
			// LineHeight apart from y 240.
			for (int i = 0; i < BoardsByStanding.Length; i++)
				_Entry.AddCaption("Ranked" + i, Font, "", new Vector2(Constants.ScreenWidth / 2f, 240f + (i * LineHeight)), Color.Cyan, 1f, 0.5f, DialogText.Alignment.Centre, true);
			_Entry.AddCaption("Initials", Font, "", new Vector2(Constants.ScreenWidth / 2f, 340f), Color.Yellow, 2f, 0.5f, DialogText.Alignment.Centre, true);

			_Entry.AddButton("DownButton", HandleButtonTouch, ButtonSource, Color.White, Font, "Down", Color.Black, new Vector2(40f, 440f), 0.5f, true);
			_Entry.AddButton("UpButton", HandleButtonTouch, ButtonSource, Color.White, Font, "Up", Color.Black, new Vector2(180f, 440f), 0.5f, true);
			_Entry.AddButton("OKButton", HandleButtonTouch, ButtonSource, Color.White, Font, "OK", Color.Black, new Vector2(320f, 440f), 0.5f, true);
			_Entry.SetButtonTouchSound("LACC_Button");

			base.CompleteInitialization();
		}

		public override void Reset()
		{
			_Background.Reset();

			// Show the message of each board the score reaches
			_RankedBoards.Clear();
			// Blanks every slot first, so a board that ranked in the previous game but not in this
			// one does not keep its old message.
			for (int i = 0; i < BoardsByStanding.Length; i++)
				_Entry.Captions["Ranked" + i].Text = "";
			foreach (string BoardName in BoardsByStanding)
			{
				if (Owner.Leaderboards[BoardName].BoardRank(CurrentGame.Score) > -1)
				{
					// Reads Count before Add, so messages fill the slots from Ranked0 with no
					// gaps; if only ThisMonthsBest and LocalBest rank, they land in Ranked0 and
					// Ranked1.
					_Entry.Captions["Ranked" + _RankedBoards.Count].Text = Owner.Leaderboards[BoardName].RankedMessage;
					_RankedBoards.Add(Owner.Leaderboards[BoardName]);
				}
			}

			_Initials = "";
			_LetterIndex = 0;
			_Entry.Activate();
			_Entry.Captions["Initials"].Text = Letters[_LetterIndex].ToString();

			base.Reset();
		}

		public override void Update(GameTime gameTime)
		{
			_Background.Update();
			_Entry.Update();
			base.Update(gameTime);
		}

		public override void Draw(GameTime gameTime)
		{
			SpriteRenderer.Begin(SpriteSortMode.FrontToBack, BlendState.AlphaBlend);
			_Background.Draw(0);
			SpriteRenderer.End();

			_Entry.Draw();

			base.Draw(gameTime);
		}

		private void HandleButtonTouch(string ButtonPressed)
		{
			switch (ButtonPressed)
			{
				case "Down":
					// Adding Length - 1 before the modulo keeps the result non-negative: from 0
					// (A) it gives (0 + 25) % 26 = 25, which is Z.
					_LetterIndex = (_LetterIndex + Letters.Length - 1) % Letters.Length;
					break;
				case "Up":
					_LetterIndex = (_LetterIndex + 1) % Letters.Length;
					break;
				case "OK":
					_Initials += Letters[_LetterIndex];
					// Each new letter starts again at A.
					_LetterIndex = 0;
					if (_Initials.Length == InitialsLength)
						_Entry.Deactivate(_Initials);
					break;
			}

			// While letters remain, the caption shows the chosen initials followed by the current
			// candidate, so "GA" at index 2 reads "GAC". After the third letter only the finished
			// initials show.
			_Entry.Captions["Initials"].Text = (_Initials.Length < InitialsLength) ? _Initials + Letters[_LetterIndex] : _Initials;
		}

		private void HandleEntryClose(string Initials)
		{
			// Every board the score reached gets the same initials and score.
			foreach (Leaderboard Board in _RankedBoards)
				Board.AttemptEntryAdd(Initials, CurrentGame.Score, "");

			if (_RankedBoards.Count > 0)
				Owner.BestLeaderboard = _RankedBoards[0];

			StartExit("TitleScene");
		}
	}
}
