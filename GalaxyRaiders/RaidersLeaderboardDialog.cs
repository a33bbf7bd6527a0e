using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using TelleFen;
using Tellenex.ArcadeCollection;

namespace GalaxyRaiders
{
    /// <summary>
    /// This dialog shows page 0 of one board as ten tinted rows. The base receives 300 as its
    /// update count.
    /// </summary>
    public class RaidersLeaderboardDialog : TitleDialogBase
    {
        #region Constants
        private const int UpdatesUntilDeactivated = 300;
        private const float Top = 350.0f;
        private const float Left = 60.0f;
        private const float NameLeftOffset = 50.0f;
        private const float NameCentreOffset = 75.0f;
        private const float ScoreOffset = 175.0f;
        private const float DateOffset = 300.0f;
        private const float TintStep = 64.0f;
        #endregion

        /// <summary>
        /// The Leaderboard being displayed.
        /// </summary>
        protected Leaderboard _Board;

        /// <summary>
        /// Determines whether the supplied leaderboard is the one shown by this dialog.
        /// </summary>
        /// <param name="CompareTo">The leaderboard to compare against.</param>
        public bool IsBestLeaderboard(Leaderboard CompareTo)
        {
            return (_Board == CompareTo);
        }

        /// <summary>
        /// Indicates whether the leaderboard has meaningful content.
        /// </summary>
        public override bool Available { get { return _Board.IsAvailable; } }

        /// <summary>
        /// Indicates whether a web action is in progress (which affects user input).
        /// </summary>
        public override bool ActionInProgress { get { return _Board.WebActionInProgress; } }

        /// <summary>
        /// Creates and initializes an instance of the RaidersLeaderboardDialog class.
        /// </summary>
        /// <param name="Owner">The scene to which this dialog belongs.</param>
        /// <param name="CloseAction">The delegate to call when the dialog is deactivated.</param>
        /// <param name="Board">The Leaderboard object to display.</param>
        public RaidersLeaderboardDialog(Scene Owner, CloseHandler CloseAction, Leaderboard Board)
            : base(Owner, CloseAction, UpdatesUntilDeactivated)
        {
            _Board = Board;
        }

        /// <summary>
        /// Initializes a DialogBase-derived object, including configuring the interface
        /// objects it contains.
        /// </summary>
        /// <param name="Font">The SpriteFont with which the dialog's captions will be rendered.</param>
        /// <param name="BoardTitle">The title shown above the leaderboard.</param>
        public void Initialize(SpriteFont Font, string BoardTitle)
        {
            Color TintColour = Color.White;

            // Headings sit on row Top. Entry i is placed at Top + LineHeight * (i + 2), which
            // leaves a blank row under the headings.
            AddCaption("Title", Font, BoardTitle,
                new Vector2(240, Top - 30),
                Color.White, 1.0f, 0.5f, DialogText.Alignment.Centre, true);

            AddCaption("NameHead", Font, "Name",
                new Vector2(Left + NameCentreOffset, Top),
                Color.White, 1.0f, 0.5f, DialogText.Alignment.Centre, true);

            AddCaption("ScoreHead", Font, "Score",
                new Vector2(Left + ScoreOffset, Top),
                Color.White, 1.0f, 0.5f, DialogText.Alignment.Centre, true);

            AddCaption("DateHead", Font, "Date", 
                new Vector2(Left + DateOffset, Top),
                Color.White, 1.0f, 0.5f, DialogText.Alignment.Centre, true);

            for(int i = 0; i < Raiders.LeaderboardLines; i++)
            {
                AddCaption("Rank_" + i, Font, (i + 1).ToString(),
                    new Vector2(Left, Top + (LineHeight * (i + 2))), TintColour,
                    1.0f, 0.5f, DialogText.Alignment.Centre, true);

                AddCaption("Name_" + i, Font, "",
                    new Vector2(Left + NameLeftOffset, Top + (LineHeight * (i + 2))), TintColour, 1.0f, 0.5f,
                    DialogText.Alignment.Left, true);

                AddCaption("Score_" + i, Font, "",
                    new Vector2(Left + ScoreOffset, Top + (LineHeight * (i + 2))), TintColour, 1.0f, 0.5f,
                    DialogText.Alignment.Centre, true);

                AddCaption("Date_" + i, Font, "",
                    new Vector2(Left + DateOffset, Top + (LineHeight * (i + 2))), TintColour, 1.0f, 0.5f,
                    DialogText.Alignment.Centre, true);

                // Color is a struct, so captions already added keep their tint. With a step of 64,
                // blue falls 255, 191, 127, 63, 0 (63 - 64 clamps to 0). Once blue is 0, green
                // falls the same way. Row 4 is therefore (255, 191, 0) and the last rows are pure
                // red.
                TintColour.B = (byte)Math.Max(TintColour.B - TintStep, 0.0f);

                if(TintColour.B == 0.0f)
                    TintColour.G = (byte)Math.Max(TintColour.G - TintStep, 0.0f);
            }
        }

        /// <summary>
        /// Updates leaderboard content when it receives an update from the TitleScene.
        /// </summary>
        /// <param name="CreditAdded">Indicates whether a credit was added this update.</param>
        public override void Update(bool CreditAdded)
        {
            // Rows beyond the number of entries on page 0 are blanked, so a short board leaves
            // empty lines instead of stale text.
            for(int i = 0; i < Raiders.LeaderboardLines; i++)
            {
                if (i < _Board.GetPage(0).Count)
                {
                    Captions["Name_" + i].Text = _Board.GetPage(0)[i].Name;
                    Captions["Score_" + i].Text = _Board.GetPage(0)[i].Score.ToString();
                    // Day comes first. In a custom .NET format, '/' becomes the current culture's
                    // date separator.
                    Captions["Date_" + i].Text = _Board.GetPage(0)[i].DateAchieved.ToString("dd/MM/yyyy");
                }
                else
                    Captions["Name_" + i].Text = Captions["Score_" + i].Text = Captions["Date_" + i].Text = "";
            }

            // A credit added while the dialog is displaying closes it with "SYS_Credit".
            if ((State == DialogState.Displaying) && CreditAdded)
                Deactivate("SYS_Credit");

            base.Update();
        }
    }

    /// <summary>
    /// Name and File must match the key and file name used for this board in Raiders.Initialize.
    /// </summary>
    public class ThisMonthLeaderboardDialog : RaidersLeaderboardDialog
    {
        /// <summary>
        /// The name of the ThisMonth dialog.
        /// </summary>
        public const string Name = "ThisMonthsBest";

        /// <summary>
        /// The isolated-storage file for the best leaderboard.
        /// </summary>
        public const string File = "Raiders_ThisMonthBoard";

        /// <summary>
        /// Creates and initializes an instance of the ThisMonthLeaderboardDialog class.
        /// </summary>
        /// <param name="Owner">The scene to which this dialog belongs.</param>
        /// <param name="CloseAction">The delegate to call when the dialog is deactivated.</param>
        /// <param name="Board">The Leaderboard object to display.</param>
        public ThisMonthLeaderboardDialog(Scene Owner, CloseHandler CloseAction, Leaderboard Board)
            : base(Owner, CloseAction, Board) { }

        /// <summary>
        /// Initializes the dialog and populates its leaderboard.
        /// </summary>
        /// <param name="Font">The font to use for the Leaderboard text.</param>
        public override void Initialize(SpriteFont Font)
        {
            _Board.RankedMessage = "You're in ths month's best!";

            Initialize(Font, "This Month's Best");
            // The board is populated after its captions exist, and again on each Activate, so
            // every showing reflects the stored board.
            _Board.Populate();
        }

        /// <summary>
        /// Activate the dialog.
        /// </summary>
        public override void Activate()
        {
            _Board.Populate();
            base.Activate();
        }
    }

    /// <summary>
    /// Name and File must match the key and file name used for the local board in
    /// Raiders.Initialize.
    /// </summary>
    public class LocalLeaderboardDialog : RaidersLeaderboardDialog
    {
        /// <summary>
        /// There are ten names, one per LeaderboardLines row. The split list is passed for both
        /// name arguments to Generate.
        /// </summary>
        private const string DefaultNames = "LAC,BJP,PIH,EJH,VJH,MIK,PJP,PAM,YAK,RYO";

        /// <summary>
        /// The name of the LocalBest dialog.
        /// </summary>
        public const string Name = "LocalBest";

        /// <summary>
        /// The isolated-storage file for the local leaderboard.
        /// </summary>
        public const string File = "Raiders_LocalBoard";

        /// <summary>
        /// Creates and initializes an instance of the LocalLeaderboardDialog class.
        /// </summary>
        /// <param name="Owner">The scene to which this dialog belongs.</param>
        /// <param name="CloseAction">The delegate to call when the dialog is deactivated.</param>
        /// <param name="Board">The Leaderboard object to display.</param>
        public LocalLeaderboardDialog(Scene Owner, CloseHandler CloseAction, Leaderboard Board)
            : base(Owner, CloseAction, Board) { }

        /// <summary>
        /// Initializes the dialog and populates its leaderboard, generating default scores if it is empty.
        /// </summary>
        /// <param name="Font">The font to use for the Leaderboard text.</param>
        public override void Initialize(SpriteFont Font)
        {
            _Board.RankedMessage = "You achieved a high score!";

            Initialize(Font, "Local Best");
            _Board.Populate();

            if (!_Board.IsAvailable)
                _Board.Generate(DefaultNames.Split(','), 20000, 1500, DefaultNames.Split(','));
        }

        /// <summary>
        /// Activate the dialog.
        /// </summary>
        public override void Activate()
        {
            _Board.Populate();

            // This repeats the Initialize check, so a board that is empty when shown gets default
            // entries before display.
            if (!_Board.IsAvailable)
                _Board.Generate(DefaultNames.Split(','), 20000, 1500, DefaultNames.Split(','));

            base.Activate();
        }
    }
}
