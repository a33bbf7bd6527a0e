/*
 * Plays the whole game through the GameFixture as a player would: showing scenes, tapping,
 * touching the stick, pressing Back, and closing and restarting the game. Most tests start with
 * _Game.Play(), change game state inside _Game.Do, and wait with _Game.Until on a condition and a
 * frame limit. They read private fields such as _Player, _Swarmers and _Bullets through
 * GameFixture.Get. Shelter and direct edits of lives, score, bonus or level bring the game to the
 * case under test. Each test reaches its own case from a fresh Play, and the accelerometer test
 * restores the settings it changes.
 */
using System.Linq;
using Microsoft.Devices.Sensors;
using Microsoft.Xna.Framework;
using TelleFen;
using Tellenex.ArcadeCollection;
using Xunit;

namespace GalaxyRaiders.Tests
{
    /// <summary>
    /// The game's jobs, as a player runs them: the intro, the three kinds of round, pause, game over and put away.
    /// </summary>
    [Collection("Game")]
    public class PlayJobTests
    {
        /// <summary>
        /// The screen point tapped to fire.
        /// </summary>
        private const float ShootX = 438, ShootY = 710;
        private readonly GameFixture _Game;
        public PlayJobTests(GameFixture Game) { _Game = Game; }

        private static Player ShipOf(GameplayScene Play) { return GameFixture.Get<Player>(Play, "_Player"); }

        // Keeps the ship from harm, so that a rule can be followed without random deaths.
        private static void Shelter(Player Ship) { GameFixture.Set(Ship, "_InvulnerabilityUpdatesRemaining", 100000); }

        [Fact]
        public void IntroLeadsIntoPlay()
        {
            // A credit is allocated on the title screen before the intro is shown.
            _Game.Show<TitleScene>("TitleScene");
            _Game.Do(() => _Game.Game.CreditManager.AllocateCredit());
            IntroScene Intro = _Game.Show<IntroScene>("IntroScene");
            MobileObject Ship = GameFixture.Get<MobileObject>(Intro, "_Player");
            float Start = Ship.Position.Y;
            // Within 30 frames the intro ship has risen (smaller Y) and its particle emitter is
            // running. Gameplay must then begin within 600 frames, at level 0.
            _Game.Frames(30);
            Assert.True(Ship.Position.Y < Start);
            Assert.True(GameFixture.Get<ParticleHandler>(Intro, "_Particles").EmitterIsRunning(GameFixture.Get<int>(Intro, "_SystemIndex")));
            _Game.Until(() => _Game.Running<GameplayScene>(), 600);
            Assert.Equal(0, _Game.CurrentGame.Level);
        }

        [Fact]
        public void SwarmRoundShipMovesFiresScoresAndLosesALife()
        {
            GameplayScene Play = _Game.Play();
            Player Ship = ShipOf(Play);
            Assert.Equal(GameData.LevelType.Normal, _Game.CurrentGame.LevelStyle);

            // Fires repeatedly until a shot scores, giving up after 200 frames.
            _Game.Until(() => { _Game.Tap(ShootX, ShootY); return _Game.CurrentGame.Score > 0; }, 200);

            float X = Ship.Position.X;
            // A touch at the far left of the stick gives full speed to the left.
            _Game.Do(() => _Game.Game.Touch(true, new Vector2(10, 710)));
            _Game.Frames(10);
            Assert.Equal(-Player.MaxMoveSpeed, Ship.Velocity.X);
            // A small push of the stick, 15 of its 80 points left of centre, moves the ship slower
            _Game.Do(() => _Game.Game.Touch(true, new Vector2(107, 710)));
            _Game.Frames(2);
            Assert.Equal(-2f, Ship.Velocity.X);
            // After release, the ship has ended up left of where it started.
            _Game.Do(() => _Game.Game.Touch(false, new Vector2(107, 710)));
            Assert.True(Ship.Position.X < X);

            int Lives = _Game.CurrentGame.Lives;
            // Waits out the ship's invulnerability, then puts a swarmer on top of it. One frame
            // later the ship is dying and one life is gone.
            _Game.Until(() => !Ship.IsInvulnerable, 1000);
            _Game.Do(() => FirstActive(Play).Position = Ship.Position);
            _Game.Frames(1);
            Assert.Equal(Player.PlayState.Dying, Ship.State);
            Assert.Equal(Lives - 1, _Game.CurrentGame.Lives);
        }

        private static Swarmer FirstActive(GameplayScene Play)
        {
            // Only swarmers both Active and Visible count; First throws if there is none.
            return GameFixture.Get<System.Collections.Generic.List<Swarmer>>(Play, "_Swarmers").First(S => S.Active && S.Visible);
        }

        [Theory]
        [InlineData(BonusPod.PowerType.AddBullet)]
        [InlineData(BonusPod.PowerType.AddShield)]
        [InlineData(BonusPod.PowerType.FreezeTime)]
        public void BonusShipDropsAPodWhosePowerTheShipTakes(BonusPod.PowerType Power)
        {
            GameplayScene Play = _Game.Play();
            Player Ship = ShipOf(Play);
            // Sheltered so that the ship survives the waits below.
            Shelter(Ship);
            BonusShip Carrier = GameFixture.Get<BonusShip>(Play, "_BonusShip");
            BonusPod Pod = GameFixture.Get<BonusPod>(Play, "_BonusPod");
            // Waits for the round to get past its opening interval before recording the bullet
            // count and the visible shield rings.
            _Game.Until(() => !_Game.CurrentGame.BetweenPhases, 200);
            CollidableObject[] Shields = GameFixture.Get<CollidableObject[]>(Ship, "_ShieldComponents");
            int Bullets = Ship.BulletsAvailable, ShieldRings = Shields.Count(S => S.Visible);

            // A large bonus total makes a power-up ready, as in the rule tests, so the carrier
            // appears within 5 frames.
            _Game.Do(() => _Game.CurrentGame.AccumulatedBonus = 100000);
            _Game.Until(() => Carrier.Active, 5);
            _Game.Do(() =>
            {
                // The carrier is moved over the ship, and a player bullet is started at the
                // carrier's own position going up, so it strikes the carrier at once and the pod
                // falls toward the ship.
                Carrier.Position.X = Ship.Position.X;
                GameFixture.Get<Bullet[]>(Play, "_Bullets")[0].Activate(Carrier.Position, new Vector2(0, -12), Bullet.Shooter.Player);
            });
            _Game.Until(() => Pod.Active, 5);
            Assert.False(Carrier.Active);
            // The pod's frame number is set to the power's value, choosing which power it gives.
            _Game.Do(() => Pod.FrameNo = (int)Power);
            // Once the pod is gone, the check matching the chosen power follows: one more bullet,
            // one more visible shield ring, or frozen time.
            _Game.Until(() => !Pod.Active, 100);

            switch (Power)
            {
                case BonusPod.PowerType.AddBullet: Assert.Equal(Bullets + 1, Ship.BulletsAvailable); break;
                case BonusPod.PowerType.AddShield: Assert.Equal(ShieldRings + 1, Shields.Count(S => S.Visible)); break;
                case BonusPod.PowerType.FreezeTime: Assert.True(_Game.CurrentGame.TimeFrozen); break;
            }
        }

        [Fact]
        public void ChaseRoundGatesPassedEarnTheGateBonusAndLeadToTheNextRound()
        {
            GameplayScene Play = _Game.Play();
            Player Ship = ShipOf(Play);
            // Jumps straight to level 2, a chase round.
            _Game.Do(() => { _Game.CurrentGame.Level = 2; Play.StartLevel(); });
            Shelter(Ship);
            Assert.Equal(GameData.LevelType.Chase, _Game.CurrentGame.LevelStyle);
            var Gates = GameFixture.Get<System.Collections.Generic.List<BonusGate>>(Play, "_Gates");
            var Swarmers = GameFixture.Get<System.Collections.Generic.List<Swarmer>>(Play, "_Swarmers");
            int Lives = _Game.CurrentGame.Lives, Score = _Game.CurrentGame.Score, MostInFlight = 0;

            // Steer through each gate as it comes down to the ship
            _Game.Until(() =>
            {
                // Picks the lowest active, unpassed gate still above y = 600 and centres the ship
                // on it, recording the most swarmers visible at once. The run ends when the status
                // panel shows the chase results.
                BonusGate Next = Gates.Where(G => G.Active && !G.Passed && G.Position.Y < 600).OrderByDescending(G => G.Position.Y).FirstOrDefault();
                if (Next != null) Ship.Position.X = Next.Position.X + Next.Width / 2;
                MostInFlight = System.Math.Max(MostInFlight, Swarmers.Count(S => S.Visible));
                return GameFixture.Get<StatusPanel>(Play, "_StatusPanel").DisplayingBonusLevelResults;
            }, 1500);

            // The swarmers of finished waves fly again in the later ones
            Assert.True(Swarmers.Count <= MostInFlight + _Game.CurrentGame.WaveSwarmerCount);
            // More than 10 gates must have come, every one passed. Lives rise by one, and the
            // score rises by at least 250 for each gate.
            Assert.True(Gates.Count > 10);
            Assert.All(Gates, G => Assert.True(G.Passed));
            Assert.Equal(Lives + 1, _Game.CurrentGame.Lives);
            Assert.True(_Game.CurrentGame.Score >= Score + 250 * Gates.Count);

            // Once the results are shown in full, a tap continues, and the next level, 3, is a
            // boss round.
            _Game.Until(() => GameFixture.Get<StatusPanel>(Play, "_StatusPanel").BonusLevelResultsComplete, 200);
            _Game.Tap(240, 400);
            _Game.Until(() => _Game.CurrentGame.Level == 3, 600);
            Assert.Equal(GameData.LevelType.Boss, _Game.CurrentGame.LevelStyle);
        }

        [Fact]
        public void BossRoundShieldTakesHitsThenTheBossDies()
        {
            GameplayScene Play = _Game.Play();
            Player Ship = ShipOf(Play);
            BossController Boss = GameFixture.Get<BossController>(Play, "_Boss");
            // Jumps straight to level 3, the boss round.
            _Game.Do(() => { _Game.CurrentGame.Level = 3; Play.StartLevel(); });
            Shelter(Ship);
            // The boss is ready to fight once it is active and no longer moving vertically.
            _Game.Until(() => Boss.Active && Boss.Velocity.Y == 0, 400);

            // The shield parts are read as plain objects and their _RemainingHits values summed,
            // giving the total the shield can still take.
            object[] Shield = ((System.Array)GameFixture.Get<object>(Boss, "_ShieldComponents")).Cast<object>().ToArray();
            int Hits = Shield.Sum(S => GameFixture.Get<int>(S, "_RemainingHits"));
            int Score = _Game.CurrentGame.Score;
            // Keeps the ship under the boss and fires every frame until the boss is killed, for at
            // most 300 frames.
            _Game.Until(() =>
            {
                Ship.Position.X = Boss.Position.X;
                _Game.Tap(ShootX, ShootY);
                return _Game.CurrentGame.BossKilled;
            }, 300);

            // The shield must have taken hits, the score must have risen by at least 2000 + 4 *
            // 125, and 61 frames later the boss is gone.
            Assert.True(Shield.Sum(S => GameFixture.Get<int>(S, "_RemainingHits")) < Hits);
            Assert.True(_Game.CurrentGame.Score >= Score + 2000 + 4 * 125);
            _Game.Frames(61);
            Assert.False(Boss.Active);
        }

        [Fact]
        public void ClearedSwarmRoundLeadsToTheNextRound()
        {
            GameplayScene Play = _Game.Play();
            Player Ship = ShipOf(Play);
            Shelter(Ship);
            _Game.Until(() => !_Game.CurrentGame.BetweenPhases, 200);
            // With one swarm left, every active swarmer is hit by a bullet. The loop goes over a
            // copy of the list, so it does not rely on the list staying unchanged while swarmers
            // are hit, and the round is complete at once.
            _Game.Do(() =>
            {
                _Game.CurrentGame.SwarmsInLevel = 1;
                foreach (Swarmer Enemy in GameFixture.Get<System.Collections.Generic.List<Swarmer>>(Play, "_Swarmers").ToArray())
                    if (Enemy.Active) Enemy.HandleImpact(GameFixture.Get<Bullet[]>(Play, "_Bullets")[0]);
            });
            Assert.True(_Game.CurrentGame.LevelComplete);
            // The ship leaves play, level 1 begins, and the ship is entering play again.
            _Game.Until(() => Ship.State == Player.PlayState.ExitingPlay, 200);
            _Game.Until(() => _Game.CurrentGame.Level == 1, 600);
            Assert.Equal(Player.PlayState.EnteringPlay, Ship.State);
        }

        [Fact]
        public void BackPausesThenContinuesOrQuits()
        {
            GameplayScene Play = _Game.Play();
            PauseDialog Pause = GameFixture.Get<PauseDialog>(Play, "_PauseDialog");
            // Back opens the pause dialog; a second Back closes it and resumes play.
            _Game.Back();
            Assert.True(Play.Paused);
            Assert.Equal(Dialog.DialogState.Displaying, Pause.State);
            _Game.Back();
            Assert.False(Play.Paused);

            // A third Back pauses again, and the tap at (388, 568) quits: the score is reset to 0
            // and the title returns within 100 frames.
            _Game.Back();
            _Game.Tap(388, 568);
            Assert.Equal(0, _Game.CurrentGame.Score);
            _Game.Until(() => _Game.Running<TitleScene>(), 100);
        }

        // Loses the last life with the given score, then enters BAA at name entry and waits for the title.
        private void EndGameAndEnterName(GameplayScene Play, int Score)
        {
            // Waits out invulnerability, then sets no lives left and the given score and puts a
            // swarmer on the ship, ending the game. When the ship is ready for rebirth the game is
            // over, and a tap leads to name entry.
            Player Ship = ShipOf(Play);
            _Game.Until(() => !Ship.IsInvulnerable, 1000);
            _Game.Do(() => { _Game.CurrentGame.Lives = 0; _Game.CurrentGame.Score = Score; FirstActive(Play).Position = Ship.Position; });
            _Game.Until(() => Ship.ReadyForRebirth, 100);
            Assert.True(_Game.CurrentGame.GameOver);
            _Game.Tap(240, 400);
            _Game.Until(() => _Game.Running<NameEntryScene>(), 100);

            _Game.Tap(240, 480);
            _Game.Tap(380, 480);
            _Game.Tap(380, 480);
            _Game.Tap(380, 480);
            _Game.Until(() => _Game.Running<TitleScene>(), 100);
        }

        [Fact]
        public void GameOverWithARankingScoreLeadsToNameEntryAndTheBoard()
        {
            // A score of 14000 gets onto the LocalBest board as BAA. The title then shows board
            // index 2.
            EndGameAndEnterName(_Game.Play(), 14000);
            TitleScene Title = (TitleScene)_Game.Scene;
            Leaderboard.Entry Added = _Game.Game.Leaderboards["LocalBest"].GetPage(0).First(E => E.Name == "BAA");
            Assert.Equal(_Game.CurrentGame.Score, Added.Score);
            Assert.Equal(2, GameFixture.Get<int>(Title, "_BoardIndex"));
        }

        [Fact]
        public void GamePutAwayIsRestoredPausedAtTheNextStart()
        {
            // The PUT entry is placed on AllTimeBest beforehand, so the test can check later that
            // the game ending does not remove it.
            _Game.Do(() => _Game.Game.Leaderboards["AllTimeBest"].AttemptEntryAdd("PUT", 4400, ""));
            GameplayScene Play = _Game.Play();
            _Game.Do(() => _Game.CurrentGame.Score = 1234);
            // Closing mid-game saves the state file. The next start restores the game paused with
            // its score, and the file is deleted.
            _Game.Close();
            Assert.True(FileHandler.FileExists("Tellenex_Raiders_GameState"));

            _Game.Start();
            Play = (GameplayScene)_Game.Scene;
            Assert.True(Play.Paused);
            Assert.Equal(1234, _Game.CurrentGame.Score);
            Assert.False(FileHandler.FileExists("Tellenex_Raiders_GameState"));

            // The tap at (92, 568) resumes play. The restored game can then be played to its end,
            // and the next Play starts a fresh, unpaused game with score 0.
            _Game.Tap(92, 568);
            Assert.False(Play.Paused);
            EndGameAndEnterName(Play, 9000);
            Assert.Contains(_Game.Game.Leaderboards["AllTimeBest"].GetPage(0), E => E.Name == "PUT" && E.Score == 4400);
            _Game.Play();
            Assert.False(Play.Paused);
            Assert.Equal(0, _Game.CurrentGame.Score);
        }

        [Fact]
        public void TiltAndTapMovesTheShipFromTheAccelerometer()
        {
            // Switches to tilt control with a zero point of Vector3.Zero, so a reading of 0.2 on X
            // moves the ship right and -0.2 moves it left.
            _Game.Do(() => { _Game.Config.ControlMethod = Controller.Method.Accelerometer; _Game.Config.AccelerometerZeroPoint = Vector3.Zero; });
            try
            {
                GameplayScene Play = _Game.Play();
                Player Ship = ShipOf(Play);
                float X = Ship.Position.X;
                _Game.Do(() => Accelerometer.SimulateReading(0.2, 0, 0));
                _Game.Frames(5);
                Assert.True(Ship.Position.X > X);
                X = Ship.Position.X;
                _Game.Do(() => Accelerometer.SimulateReading(-0.2, 0, 0));
                _Game.Frames(5);
                Assert.True(Ship.Position.X < X);
            }
            finally
            {
                // Puts back the stick control and the zero point, then shows the title, so that
                // later tests start from the usual settings and scene.
                _Game.Do(() => { _Game.Config.ControlMethod = Controller.Method.RightHandVirtualStick; _Game.Config.AccelerometerZeroPoint = -Vector3.One; });
                _Game.Show<TitleScene>("TitleScene");
            }
        }
    }
}
