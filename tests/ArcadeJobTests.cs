/*
 * Drives a running Raiders through the shared GameFixture, tapping screen points and pressing Back
 * as a player would, and checks what the title, intro, options and gameplay scenes do with
 * credits, leaderboards and stored settings. Every test in the "Game" collection shares one game,
 * so each test first shows the scene it needs, and a test that changes stored settings puts them
 * back. A Tap runs 28 frames and a Back runs 25, so each assertion after one sees the game after
 * those frames.
 */
using System;
using System.IO;
using System.Linq;
using Microsoft.Xna.Framework;
using TelleFen;
using Tellenex.ArcadeCollection;
using Xunit;

namespace GalaxyRaiders.Tests
{
    /// <summary>
    /// The cabinet's jobs, as a player runs them: loading, credits, the boards, the options and the settings.
    /// </summary>
    [Collection("Game")]
    public class ArcadeJobTests
    {
        /// <summary>
        /// State left by one test, such as spent credits or the scene on screen, carries into the
        /// next test because the fixture is shared.
        /// </summary>
        private readonly GameFixture _Game;
        public ArcadeJobTests(GameFixture Game) { _Game = Game; }

        [Fact]
        public void GameLoadsItsContentAndReachesTheTitle()
        {
            _Game.Show<TitleScene>("TitleScene");
            Assert.True(TextureHandler.LoadComplete && AudioHandler.EffectsLoaded && AudioHandler.MusicLoaded);
            // The count is fixed at 25, so adding or dropping a texture from loading changes this
            // line.
            Assert.Equal(25, TextureHandler.Textures.Count);
        }

        [Fact]
        public void CreditsAreAddedRefundedAndSpentWhenTheIntroEnds()
        {
            TitleScene Title = _Game.Show<TitleScene>("TitleScene");
            CreditHandler Credits = _Game.Game.CreditManager;
            int Available = Credits.AvailableCredits;

            // The bottom row is used here as add credit at x 60, refund at x 300 and start at x
            // 420. The next two asserts check the first two points.
            _Game.Tap(60, 760);
            Assert.Equal(Credits.CreditsPerPlay, Credits.AllocatedCredits);
            _Game.Tap(300, 760);
            Assert.Equal(0, Credits.AllocatedCredits);
            _Game.Tap(60, 760);
            _Game.Tap(420, 760);
            // The balance is still whole while the intro runs. The credit comes off only once
            // gameplay is running.
            _Game.Until(() => _Game.Scene is IntroScene, 100);
            Assert.Equal(Available, Credits.AvailableCredits);
            _Game.Until(() => _Game.Running<GameplayScene>(), 600);
            Assert.Equal(Available - Credits.CreditsPerPlay, Credits.AvailableCredits);

            // Once the local balance is spent the start screen says so, and no credit can be added
            _Game.Do(() => { while (!Credits.CreditInDebt) { Credits.AllocateCredit(); Credits.UpdateUsedCredit(); } });
            // The caption is checked only after the title is shown again following the loop that
            // ran the balance into debt.
            _Game.Show<TitleScene>("TitleScene");
            Assert.Equal("NO CREDIT - See Options", GameFixture.Get<StartScreenDialog>(Title, "_StartScreen").Captions["InfoText1"].Text);
            _Game.Tap(60, 760);
            // While in debt, the add-credit tap leaves nothing allocated.
            Assert.Equal(0, Credits.AllocatedCredits);
        }

        [Fact]
        public void TitleBoardsTakeTurnsUntilACreditIsAdded()
        {
            TitleScene Title = _Game.Show<TitleScene>("TitleScene");
            // _Boards and _BoardIndex are private and are read by name through reflection, so
            // renaming them breaks the test.
            RaidersLeaderboardDialog[] Boards = GameFixture.Get<RaidersLeaderboardDialog[]>(Title, "_Boards");
            int First = GameFixture.Get<int>(Title, "_BoardIndex");
            _Game.Until(() => GameFixture.Get<int>(Title, "_BoardIndex") != First, 400);
            // The index wraps. For example, with three boards and First at 2, Second is 0.
            int Second = (First + 1) % Boards.Length;
            Assert.Equal(Second, GameFixture.Get<int>(Title, "_BoardIndex"));

            // Once a credit is allocated, rotation stops. After 400 frames the current board is
            // closed and the index has not moved.
            _Game.Do(() => _Game.Game.CreditManager.AllocateCredit());
            _Game.Frames(400);
            Assert.Equal(Dialog.DialogState.Closed, Boards[Second].State);
            Assert.Equal(Second, GameFixture.Get<int>(Title, "_BoardIndex"));
            // Refunding the credit restarts rotation, and the index moves within a single frame.
            _Game.Do(() => _Game.Game.CreditManager.RefundCredit());
            _Game.Frames(1);
            Assert.NotEqual(Second, GameFixture.Get<int>(Title, "_BoardIndex"));
        }

        [Fact]
        public void OptionsMenuOpensEachEntry()
        {
            _Game.Show<TitleScene>("TitleScene");
            _Game.Tap(180, 760);
            _Game.Until(() => _Game.Running<OptionsScene>(), 100);
            OptionsScene Options = (OptionsScene)_Game.Scene;

            // Each tuple holds a tap point and the name _RunningDialog should hold once the entry
            // opens.
            foreach (var Entry in new[] { (85, 370, "AboutDialog"), (85, 450, "HowToPlayDialog"), (395, 370, "ControlMenu"),
                (395, 450, "SoundMenu"), (395, 530, "ClearLocalScoresMenu") })
            {
                _Game.Tap(Entry.Item1, Entry.Item2);
                Assert.Equal(Entry.Item3, GameFixture.Get<string>(Options, "_RunningDialog"));
                // Back from each entry must return the options scene to MainMenu before the next
                // entry is tapped.
                _Game.Back();
                Assert.Equal("MainMenu", GameFixture.Get<string>(Options, "_RunningDialog"));
            }

            // The browser and store tasks write what they open to Console.Out, so output is
            // captured here. The finally block restores it even if a tap throws.
            TextWriter Out = Console.Out;
            StringWriter Shown = new StringWriter();
            Console.SetOut(Shown);
            try
            {
                _Game.Tap(85, 290);
                _Game.Tap(395, 290);
                _Game.Tap(85, 530);
            }
            finally { Console.SetOut(Out); }
            Assert.Contains("MarketplaceReviewTask", Shown.ToString());
            // did carries Environment.MachineName because
            // DeviceExtendedProperties.GetValue("DeviceName") returns that name here.
            Assert.Contains("m_BuyCredit.aspx?did=" + Environment.MachineName + "&dt=wp&gn=LAC_Raiders", Shown.ToString());
            Assert.Contains("arcadecollection/mobile/", Shown.ToString());

            _Game.Back();
            _Game.Until(() => _Game.Running<TitleScene>(), 100);
        }

        [Fact]
        public void ControlAndSoundSettingsAreKeptForTheNextStart()
        {
            _Game.Show<OptionsScene>("OptionsScene");
            try
            {
                // 395,370 opens ControlMenu and 395,340 picks a setting in it. The sound entry at
                // 395,450 is then used the same way, and the pick sets SoundVolume to 0.
                _Game.Tap(395, 370);
                _Game.Tap(395, 340);
                _Game.Back();
                _Game.Tap(395, 450);
                _Game.Tap(395, 340);
                Assert.Equal(0f, AudioHandler.SoundVolume);
                _Game.Back();

                // A new Configuration built on the game thread reads the stored settings back,
                // which shows they were kept and not just held in memory.
                Configuration Kept = _Game.Do(() => new Configuration());
                Assert.Equal(Controller.Method.Accelerometer, Kept.ControlMethod);
                Assert.False(Kept.SoundEffectsOn);
                Kept.Dispose();
            }
            finally
            {
                // Stores the defaults again so later tests in the collection start with the
                // right-hand stick and sound on.
                _Game.Do(() => { _Game.Config.ControlMethod = Controller.Method.RightHandVirtualStick; _Game.Config.SoundEffectsOn = true; _Game.Config.Store(); });
                AudioHandler.SoundVolume = 1f;
            }
        }

        [Fact]
        public void ClearingTheLocalHighScoresEmptiesThatBoard()
        {
            Leaderboard Local = _Game.Game.Leaderboards["LocalBest"];
            // Adds ZZZ to LocalBest so there is something to clear.
            _Game.Do(() => Local.AttemptEntryAdd("ZZZ", 99999, ""));
            OptionsScene Options = _Game.Show<OptionsScene>("OptionsScene");
            _Game.Tap(395, 530);
            // The confirm point at 85,340 in ClearLocalScoresMenu must remove the board's file.
            _Game.Tap(85, 340);
            Assert.False(FileHandler.FileExists("Raiders_LocalBoard"));

            TitleScene Title = _Game.Show<TitleScene>("TitleScene");
            Assert.Equal(0, GameFixture.Get<int>(Title, "_BoardIndex"));
            // After clearing, the board reads back with LAC first and no ZZZ, so it holds
            // generated entries rather than being empty.
            Assert.Equal("LAC", Local.GetPage(0)[0].Name);
            Assert.DoesNotContain(Local.GetPage(0), Entry => Entry.Name == "ZZZ");
        }
    }
}
