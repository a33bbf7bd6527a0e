/*
 * Tests the game's rule model (GameData) and its attack objects (Formation, Wave, BonusGate)
 * directly, without playing through scenes. GameData rules run inside WithGame, which builds a
 * fresh GameData for each test, so no state carries over between them. StartRound sets a level and
 * runs updates until the round's opening interval has passed. Attack-path tests run inside
 * _Game.Do on the fixture's GameplayScene and build their swarmers with the Swarmers helper. Each
 * test disposes of everything it made in a finally block, so a failed assertion still frees it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using TelleFen;
using Xunit;

namespace GalaxyRaiders.Tests
{
    /// <summary>
    /// The game's rules: the rounds and their phases, the attack paths, and the gates.
    /// </summary>
    [Collection("Game")]
    public class GameRuleTests
    {
        /// <summary>
        /// Shared fixture from the "Game" collection; xUnit runs tests in one collection one at a
        /// time, so they can share its scenes.
        /// </summary>
        private readonly GameFixture _Game;
        public GameRuleTests(GameFixture Game) { _Game = Game; }

        /// <summary>
        /// Calls SetForGameStart before the rule and disposes of the data in finally, so even a
        /// failing assertion frees it.
        /// </summary>
        private static void WithGame(Action<GameData> Rule)
        {
            GameData Data = new GameData();
            try
            {
                Data.SetForGameStart();
                Rule(Data);
            }
            finally { Data.Dispose(); }
        }

        /// <summary>
        /// Level is set before SetForLevelStart because the round type is chosen from it (see the
        /// first test). The loop then runs exactly UpdatesBetweenPhases updates, which the first
        /// test shows is when StartPhase turns true, so the round is under way on return.
        /// </summary>
        private static void StartRound(GameData Data, int Level)
        {
            Data.Level = Level;
            Data.SetForLevelStart();
            for (int i = 0; i < GameData.UpdatesBetweenPhases; i++) Data.Update();
        }

        [Fact]
        public void RoundsRunSwarmSwarmChaseBossAndWaitOutTheirPhaseInterval()
        {
            WithGame(Data =>
            {
                // Two cycles of four levels: Level % 4 of 0 and 1 give swarm rounds, 2 a chase
                // round and 3 a boss round. Swarm rounds get 2 + Level % 4 swarms, so levels 0 and
                // 4 have 2 and levels 1 and 5 have 3; other rounds have none.
                for (int Level = 0; Level < 8; Level++)
                {
                    Data.Level = Level;
                    Data.SetForLevelStart();
                    GameData.LevelType Expected = new[] { GameData.LevelType.Normal, GameData.LevelType.Normal, GameData.LevelType.Chase, GameData.LevelType.Boss }[Level % 4];
                    Assert.Equal(Expected, Data.LevelStyle);
                    Assert.Equal(Expected == GameData.LevelType.Normal ? 2 + Level % 4 : 0, Data.SwarmsInLevel);
                }

                Data.SetForLevelStart();
                // While the phase timer is held, 100 updates leave the round between phases. After
                // release it takes a full UpdatesBetweenPhases updates to start the phase, so held
                // updates count toward nothing.
                Data.PhaseTimerHeld = true;
                for (int i = 0; i < 100; i++) Data.Update();
                Assert.True(Data.BetweenPhases);
                Data.PhaseTimerHeld = false;
                for (int i = 1; i < GameData.UpdatesBetweenPhases; i++) { Data.Update(); Assert.False(Data.StartPhase); }
                Data.Update();
                Assert.True(Data.StartPhase);
                Assert.False(Data.BetweenPhases);
            });
        }

        [Fact]
        public void ExtraLivesComeAtFifteenThousandThenEveryTwentyFiveThousand()
        {
            WithGame(Data =>
            {
                // Lives start at 3. A score of exactly 15000 gives nothing; 15001 gives one life,
                // and the second update at that score gives no more. 40001 is past 15000 + 25000,
                // so the next life follows.
                StartRound(Data, 0);
                Data.Score = 15000; Data.Update();
                Assert.Equal(3, Data.Lives);
                Data.Score = 15001; Data.Update(); Data.Update();
                Assert.Equal(4, Data.Lives);
                Data.Score = 40001; Data.Update();
                Assert.Equal(5, Data.Lives);
            });
        }

        [Fact]
        public void EachRoundTypeCompletesByItsOwnRule()
        {
            WithGame(Data =>
            {
                // A swarm round ends when no swarms remain, but not once Lives is below zero.
                StartRound(Data, 0);
                Assert.False(Data.LevelComplete);
                Data.SwarmsInLevel = 0;
                Assert.True(Data.LevelComplete);
                Data.Lives = -1;
                Assert.False(Data.LevelComplete);
                Data.Lives = 3;

                // Level 3 is a boss round, which ends only when the boss is killed.
                StartRound(Data, 3);
                Assert.False(Data.LevelComplete);
                Data.BossKilled = true;
                Assert.True(Data.LevelComplete);

                // Level 2 is a chase round, which ends by time: the loop checks 903 times, before
                // each update, that it has not ended, and it has ended after the 903rd update.
                StartRound(Data, 2);
                for (int i = 0; i <= 900 + 2; i++) { Assert.False(Data.LevelComplete); Data.Update(); }
                Assert.True(Data.LevelComplete);
            });
        }

        [Fact]
        public void TimeFreezeAndPowerUpsBelongToSwarmRounds()
        {
            WithGame(Data =>
            {
                StartRound(Data, 0);
                // The freeze lasts exactly TimeFreezeDuration updates.
                Data.FreezeTime();
                for (int i = 0; i < GameData.TimeFreezeDuration; i++) { Assert.True(Data.TimeFrozen); Data.Update(); }
                Assert.False(Data.TimeFrozen);

                // ReadyForPowerUp is false at 1500 and true at 3100. ResetPowerUpState takes 3100
                // down to 100, not to zero.
                Data.AccumulatedBonus = 1500;
                Assert.False(Data.ReadyForPowerUp);
                Data.AccumulatedBonus = 3100;
                Assert.True(Data.ReadyForPowerUp);
                Data.ResetPowerUpState();
                Assert.Equal(100, Data.AccumulatedBonus);

                // In a chase round, FreezeTime has no effect and no bonus total, however large,
                // makes a power-up ready.
                StartRound(Data, 2);
                Data.FreezeTime();
                Data.AccumulatedBonus = 100000;
                Assert.False(Data.TimeFrozen);
                Assert.False(Data.ReadyForPowerUp);
            });
        }

        [Fact]
        public void SwarmRowsStayWithinTheSwarmersThereAre()
        {
            WithGame(Data =>
            {
                // The step skips from each level with Level % 4 == 1 to the next level that is a
                // multiple of 4, so only swarm rounds are visited: 0, 1, 4, 5, 8, 9 and on to 37.
                for (int Level = 0; Level < 40; Level += (Level % 4 == 1) ? 3 : 1)
                {
                    Data.Level = Level;
                    Data.SetForLevelStart();
                    // Each swarm count from the level's own down to 1 is tried. Every row has 6 to
                    // 10 cells and a valid type, and at least one row is of type 0.
                    for (int Swarms = Data.SwarmsInLevel; Swarms > 0; Swarms--)
                    {
                        Data.SwarmsInLevel = Swarms;
                        Data.CreateSwarmParameters();
                        Assert.Equal(Data.SwarmRowCells.Length, Data.SwarmRowTypes.Length);
                        Assert.All(Data.SwarmRowCells, Cells => Assert.InRange(Cells, 6, 10));
                        Assert.All(Data.SwarmRowTypes, Type => Assert.InRange(Type, 0, Swarmer.TypeCount - 1));
                        Assert.Contains(0, Data.SwarmRowTypes);
                    }
                }
            });
        }

        /// <summary>
        /// Makes Count swarmers of one type, passing 0 and i as the swarm position. Their swarm
        /// cells are 40 apart on y = 100, so the third one (i = 2) gets cell (180, 100).
        /// </summary>
        private List<Swarmer> Swarmers(GameplayScene Play, int Count, int Type)
        {
            List<Swarmer> Made = new List<Swarmer>();
            for (int i = 0; i < Count; i++)
            {
                Swarmer Enemy = new Swarmer(Play, "Test_Swarmer" + i);
                Enemy.SetTypeAndSwarmPosition(Type, 0, i);
                Enemy.SwarmCellPosition = new Vector2(100 + i * 40, 100);
                Made.Add(Enemy);
            }
            return Made;
        }

        [Fact]
        public void FormationFliesItsPathThenHandsItsSwarmersBackToTheSwarm()
        {
            _Game.Do(() =>
            {
                GameplayScene Play = _Game.SceneNamed<GameplayScene>("GameplayScene");
                Formation Attack = new Formation(Play, "Test_Form");
                List<Swarmer> Flight = Swarmers(Play, 3, 1);
                try
                {
                    // The formation's first waypoint must lie inside the attack zone passed in.
                    Attack.CreatePath(Formation.AttackPathDistance, AttackPath.AttackZoneTopY, AttackPath.AttackZoneHeight);
                    Assert.InRange(Attack.FirstWaypoint.Y, AttackPath.AttackZoneTopY, AttackPath.AttackZoneTopY + AttackPath.AttackZoneHeight);
                    // Attaching takes each swarmer out of the swarm and sets the formation
                    // running. The multiplier is 1 while all are on the path and goes to 2 once
                    // one is gone.
                    foreach (Swarmer Member in Flight) Attack.AttachSwarmer(Member, false);
                    Assert.True(Attack.Running);
                    Assert.All(Flight, Member => Assert.False(Member.AttachedToSwarm));
                    Assert.Equal(1, Attack.ScoreMultiplier);
                    Attack.RemainingOnPath--;
                    Assert.Equal(2, Attack.ScoreMultiplier);

                    // The 5000-update limit ends the loop even if the path never finishes.
                    for (int i = 0; i < 5000 && Attack.Running; i++)
                    {
                        Attack.Update();
                        foreach (Swarmer Member in Flight) Member.Update();
                    }
                    Assert.False(Attack.Running);
                    // At the path's end, every member is back in the swarm and standing still.
                    Assert.All(Flight, Member => Assert.True(Member.AttachedToSwarm && Member.Velocity == Vector2.Zero));
                }
                finally { Attack.Dispose(); StoreableObject.DisposeOfList(Flight.ToArray()); }
            });
        }

        [Fact]
        public void WaveMembersStartInTurnScoreMoreAsTheyFallAndLeaveAtThePathsEnd()
        {
            _Game.Do(() =>
            {
                GameplayScene Play = _Game.SceneNamed<GameplayScene>("GameplayScene");
                Wave Attack = new Wave(Play, "Test_Wave");
                List<Swarmer> Flight = Swarmers(Play, 4, 2);
                try
                {
                    // A wave path starts off-screen to the left or right, and each attached member
                    // is placed at its first waypoint.
                    Attack.CreatePath(Wave.AttackPathDistance, 100, 400);
                    Assert.True(Attack.FirstWaypoint.X < 0 || Attack.FirstWaypoint.X > Constants.ScreenWidth);
                    foreach (Swarmer Member in Flight) Attack.AttachSwarmer(Member);
                    Assert.All(Flight, Member => Assert.Equal(Attack.FirstWaypoint, Member.Position));
                    Assert.Equal(2, Attack.ScoreMultiplier);

                    // After InterMemberStartDelayUpdates + 1 updates the first member has left its
                    // start but the fourth has not, so members set off one after another.
                    for (int i = 0; i < Wave.InterMemberStartDelayUpdates + 1; i++) { Attack.Update(); foreach (Swarmer Member in Flight) Member.Update(); }
                    Assert.NotEqual(Attack.FirstWaypoint, Flight[0].Position);
                    Assert.Equal(Attack.FirstWaypoint, Flight[3].Position);

                    // The multiplier starts at 2 and doubles for each member lost: 4 after two are
                    // reset, 8 after three.
                    Flight[0].Reset(); Flight[1].Reset();
                    Assert.Equal(4, Attack.ScoreMultiplier);
                    Flight[2].Reset();
                    Assert.Equal(8, Attack.ScoreMultiplier);

                    // Unlike a formation, a wave leaves its last member inactive at the path's end
                    // rather than returning it to the swarm.
                    for (int i = 0; i < 5000 && Attack.Running; i++) { Attack.Update(); Flight[3].Update(); }
                    Assert.False(Attack.Running);
                    Assert.False(Flight[3].Active);
                }
                finally { Attack.Dispose(); StoreableObject.DisposeOfList(Flight.ToArray()); }
            });
        }

        [Fact]
        public void SwarmerTakenByANewWaveIsLeftToIt()
        {
            _Game.Do(() =>
            {
                GameplayScene Play = _Game.SceneNamed<GameplayScene>("GameplayScene");
                Wave First = new Wave(Play, "Test_Wave1"), Second = new Wave(Play, "Test_Wave2");
                List<Swarmer> Flight = Swarmers(Play, 2, 3);
                try
                {
                    First.CreatePath(Wave.AttackPathDistance, 100, 400);
                    Second.CreatePath(Wave.AttackPathDistance, 100, 400);
                    First.AttachSwarmer(Flight[0]);
                    First.AttachSwarmer(Flight[1]);
                    // The first swarmer is reset, given a new swarm position and attached to the
                    // second wave. Twenty updates of the first wave then leave it standing, while
                    // the member still in that wave moves.
                    Flight[0].Reset();
                    Flight[0].SetTypeAndSwarmPosition(3, 1, 0);
                    Second.AttachSwarmer(Flight[0]);

                    for (int i = 0; i < 20; i++) First.Update();
                    Assert.Equal(Vector2.Zero, Flight[0].Velocity);
                    Assert.NotEqual(Vector2.Zero, Flight[1].Velocity);
                }
                finally { First.Dispose(); Second.Dispose(); StoreableObject.DisposeOfList(Flight.ToArray()); }
            });
        }

        [Fact]
        public void GateThatFallsPastTheShipUnpassedIsMarkedMissed()
        {
            _Game.Do(() =>
            {
                // The left marker shows frame 1 at first. Once the gate has fallen below y = 600
                // and been updated once more without being passed, the marker shows frame 2, and
                // 100 more updates make the gate inactive.
                BonusGate Gate = new BonusGate(_Game.SceneNamed<GameplayScene>("GameplayScene"), "");
                Gate.Start(10, 60);
                MobileObject Post = GameFixture.Get<MobileObject>(Gate, "_LeftSideMarker");
                Assert.Equal(1, Post.FrameNo);
                while (Gate.Position.Y <= 600) Gate.Update();
                Gate.Update();
                Assert.False(Gate.Passed);
                Assert.Equal(2, Post.FrameNo);
                for (int i = 0; i < 100; i++) Gate.Update();
                Assert.False(Gate.Active);
            });
        }
    }
}
