using System.Linq;
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework;
using TelleFen;

namespace GalaxyRaiders
{
    /// <summary>
    /// Per-game state and timers. Update raises one-update event flags that other code reads.
    /// </summary>
    public class GameData : StoreableObject
    {
        /// <summary>
        /// Levels whose number modulo LevelTypeModulator equals this value are chase levels
        /// </summary>
        private const int ChaseLevelModuloValue = 2;
        /// <summary>
        /// Levels whose number modulo LevelTypeModulator equals this value are boss levels
        /// </summary>
        private const int BossLevelModuloValue = 3;
        /// <summary>
        /// The duration increments with level, and durations beyond this number preclude addition of arrival gates and 
        /// further addition of wave attacks
        /// </summary>
        private const int ChaseStageDurationBase = 900;
        /// <summary>
        /// The minimum number of updates that must pass between successive wave attacks
        /// </summary>
        private const int MinUpdatesBetweenWaves = 100;
        /// <summary>
        /// The number of updates that must pass between level phases, where no enemies attack and no powerups
        /// are drifting across the screen
        /// </summary>
        public const int UpdatesBetweenPhases = 75;
        /// <summary>
        /// Level % 4: 2 is a chase level, 3 is a boss level, and 0 or 1 are normal. Levels 6 and 7
        /// are chase and boss.
        /// </summary>
        public const int LevelTypeModulator = 4;
        private const int SwarmBaseRows = 6;
        private const int SwarmRowMinCells = 6;
        private const int SwarmRowMaxCells = 10;
        private const int SwarmCellCountBase = 6;
        public const int TimeFreezeDuration = 150;


        private const int FirstExtraLifeScore = 15000;
        private const int ExtraLifeScoreIncrementer = 25000;
     
        private List<int> _SwarmRowCellCounts;
        private List<int> _SwarmRowEnemyTypes;
        /// <summary>
        /// the number that will be randomly generated for checking whether a swarm shoots
        /// </summary>
        private int _SwarmBaseShotChance;
        /// <summary>
        /// Counts down between periodic checks of whether the swarm attacks individually
        /// </summary>
        private int _SwarmCurrentShotChance;
        /// <summary>
        /// The random number to generate for checking whether a swarm enters formation
        /// </summary>
        private int _FormationBaseChance;
        /// <summary>
        /// Counts down between periodic checks of whether a swarm attacks in formation
        /// </summary>
        private int _FormationCurrentChance;
        /// <summary>
        /// The random number to generate for checking whether a new wave is instigated
        /// </summary>
        private int _WaveBaseChance;
        /// <summary>
        /// Counts down between periodic checks of whether a wave should generate
        /// </summary>
        private int _WaveCurrentChance;

        private int _NextExtraLifeScore;
        /// <summary>
        /// For chase levels, the duration settings for the level minus the updates the stage has persisted
        /// is the time remaining in the level
        /// </summary>
        private int _StageDurationInUpdates;
        /// <summary>
        /// Between levels, no enemies attack and no powerups are drifting across the screen
        /// for a certain number of updates
        /// </summary>
        private bool _BetweenPhases;
        /// <summary>
        /// Tracks the remaining updates before the level starts in earnest
        /// </summary>
        private int _UpdatesUntilNextPhase;
        /// <summary>
        /// counts down the length of time after touching a clock pod
        /// </summary>
        private int _TimeFreezeUpdatesRemaining;
        private LevelType _LevelStyle;
        /// <summary>
        /// Divides the base shot chance when the swarm shot countdown is reset; set by stage type
        /// </summary>
        private float _ShootChanceModifier;

        public int Lives;
        public int Score;
        public int Level;
        public int AccumulatedBonus;

        public bool PhaseTimerHeld { get; set; }
        public bool StartPhase { get; set; }
        public bool SwarmerShooting { get; set; }
        public bool StartAttack { get; set; }
        public bool StartGate { get; set; }

        /// <summary>
        /// The number of swarms which need to be destroyed before the stage ends, if the stage type is normal
        /// </summary>
        public int SwarmsInLevel { get; set; }
        /// <summary>
        /// If the stage type is Boss, this boolean dictates whether the level has completed
        /// </summary>
        public bool BossKilled { get; set; }
        /// <summary>
        /// Reveals whether the stage type is normal, chase, or boss
        /// </summary>
        public LevelType LevelStyle
        {
            get { return _LevelStyle; }
        }
        public bool BetweenPhases
        {
            get { return _BetweenPhases; }
        }
        public bool GameOver
        {
            // Lives of 0 is still in play. The game ends only below zero.
            get { return Lives < 0; }
        }
        /// <summary>
        /// Whether enough bonus has accumulated in a normal stage to release a powerup
        /// </summary>
        public bool ReadyForPowerUp
        {
            // The bonus must strictly exceed the level threshold, and only normal levels outside
            // the phase interval qualify.
            get { return AccumulatedBonus > (BonusShip.ScoreBase + (BonusShip.ScoreMod * Level)) && LevelStyle == LevelType.Normal && !_BetweenPhases; }
        }
        /// <summary>
        /// Rate at which the swarmer will attack the player in formation, subject to a level limit
        /// </summary>
        public float SwarmerFormationAttackVelocity
        {
            get { return Math.Min(Swarmer.SpeedBase + (Level * Swarmer.SpeedMod), Swarmer.SpeedMax); }
        }
        /// <summary>
        /// Indicates that the attacking is happening free-form, which is faster than formation
        /// </summary>
        public float SwarmerWaveAttackVelocity
        {
            get { return Math.Min(Swarmer.SpeedBase + (Level * Swarmer.SpeedMod), Swarmer.SpeedMax) * Wave.SwarmerSpeedModifier; }
        }
        /// <summary>
        /// For forming the swarm, this is the number of cells in each row
        /// </summary>
        public int[] SwarmRowCells
        {
            get { return _SwarmRowCellCounts.ToArray(); }
        }
        /// <summary>
        /// The enemy types associated with each row; the top row will be the first index and work down
        /// </summary>
        public int[] SwarmRowTypes
        {
            get { return _SwarmRowEnemyTypes.ToArray(); }
        }
        /// <summary>
        /// The number of swarmers in a wave attack, subject to a maximum amount by level
        /// </summary>
        public int WaveSwarmerCount
        {
            // Integer division adds one swarmer every five levels: levels 0-4 get the base count,
            // 5-9 get base + 1, up to the maximum.
            get { return Math.Min(Wave.SwarmerCountMax, Wave.SwarmerCountBase + (Level / 5)); }
        }
         /// <summary>
        /// The speed of the anti-level-completion gate, based on level
        /// </summary>
        public float BonusGateSpeed
        {
            get { return BonusGate.SpeedBase + (Level * BonusGate.SpeedModifier); }
        }
        /// <summary>
        /// The width of the anti-level-completion gate, based on level
        /// </summary>
        public float BonusGateWidth
        {
            get { return Math.Max(BonusGate.MinimumWidth, BonusGate.MaximumWidth - (Level * BonusGate.WidthModifier)); }
        }
        /// <summary>
        /// The speed of the player ship in a chase level, based on level
        /// </summary>
        public float BonusShipSpeed
        {
            get { return Math.Min(BonusShip.SpeedBase + (BonusShip.SpeedMod * Level), BonusShip.SpeedMax); }
        }
        /// <summary>
        /// The speed of the time freeze pod
        /// </summary>
        public float BonusPodSpeed
        {
            get { return Math.Min(BonusPod.SpeedBase + (BonusPod.SpeedMod * Level), BonusPod.SpeedMax); }
        }
        public bool TimeFrozen
        {
            // The freeze counter can run in any level type but only takes effect in normal levels.
            get { return _TimeFreezeUpdatesRemaining > 0 && LevelStyle == LevelType.Normal; }
        }
        public bool LevelComplete
        {
            get
            {
                bool LevelDone = false;

                switch (LevelStyle)
                {
                    case LevelType.Chase:
                        // A chase level lasts more than 900 + Level updates: level 2 ends once the
                        // duration exceeds 902.
                        LevelDone = _StageDurationInUpdates > (ChaseStageDurationBase + Level);                        
                        break;
                    case LevelType.Boss:
                        LevelDone = BossKilled;
                        break;
                    case LevelType.Normal:
                    default:
                        LevelDone = SwarmsInLevel < 1;
                        break;
                }

                // A level never counts as complete once the game is over.
                return LevelDone && !GameOver;
            }
        }

        public GameData()
            : base("GameData", "Tellenex_Raiders_GameState")
        {
            _SwarmRowCellCounts = new List<int>();
            _SwarmRowEnemyTypes = new List<int>();
        }

        public void SetForGameStart()
        {
            // Level 0 is a normal level. The formation base chance reuses the 150 of
            // TimeFreezeDuration, and waves use 100.
            Lives = 3;
            Score = 0;
            Level = 0;
            _SwarmBaseShotChance = 50;
            _FormationBaseChance = GameData.TimeFreezeDuration;
            _WaveBaseChance = GameData.MinUpdatesBetweenWaves;
            _NextExtraLifeScore = FirstExtraLifeScore;
        }

        /// <summary>
        /// Called each cycle; tracks timers within the game state and alters action chances to change enemy attacks over time
        /// </summary>
        public void Update()
        {
            // Event flags are pulses cleared every call, so readers must check them in the same
            // update.
            StartPhase = false;
            SwarmerShooting = false;
            StartAttack = false;
            StartGate = false;
            // A held phase timer freezes every countdown, but the extra-life check below still
            // runs.
            if(!GameOver && !PhaseTimerHeld)
            {
                if (_BetweenPhases)
                    {
                        // Pre-decrement: starting at 75, StartPhase fires on the 75th update.
                        if (--_UpdatesUntilNextPhase < 1)
                        {
                            _BetweenPhases = false;
                            StartPhase = true;
                        }
                    }
                else
                {
                    if (!TimeFrozen && !BossKilled)
                    {
                        // In chase levels the swarm stops shooting for the final 150 updates: at
                        // level 2, only while duration + 150 < 902. After a shot the countdown
                        // reloads to base / modifier, starting from base 50: 151 in chase, 40 in
                        // boss, 50 in normal.
                        if (LevelStyle != LevelType.Chase || _StageDurationInUpdates + TimeFreezeDuration < ChaseStageDurationBase + Level)
                        if (Utility.GetNextRandom(--_SwarmCurrentShotChance) < 1)
                        {
                            SwarmerShooting = true;
                            _SwarmCurrentShotChance = (int)(_SwarmBaseShotChance / _ShootChanceModifier);
                        }
                    }
                    if (LevelStyle == LevelType.Normal)
                    {
                        // Formation attacks are rolled only in normal levels, and they continue
                        // during a time freeze.
                        if (Utility.GetNextRandom(--_FormationCurrentChance) < 1)
                        {
                            StartAttack = true;
                            _FormationCurrentChance = _FormationBaseChance;
                        }
                    }
                    else if (LevelStyle == LevelType.Chase)
                    {
                        // No wave starts in the final Wave.LastLaunchUpdate updates of a chase.
                        if (_StageDurationInUpdates + Wave.LastLaunchUpdate < ChaseStageDurationBase + Level) // no more wave attacks in the last seconds
                        {
                            // After a wave reloads the counter to its base, the check below blocks
                            // further rolls until the next multiple of 100 updates nudges it under
                            // the base. Update 0 also counts, so rolling begins at once.
                            if (_StageDurationInUpdates % MinUpdatesBetweenWaves < 1)
                                _WaveCurrentChance--;
                            if (_WaveCurrentChance < _WaveBaseChance)
                                if (Utility.GetNextRandom(--_WaveCurrentChance) < 1)
                                {
                                    StartAttack = true;
                                    _WaveCurrentChance = _WaveBaseChance;
                                }
                        }

                        // A gate starts every BonusGate.FrequencyModulator updates, except near
                        // the end of the chase.
                        if(_StageDurationInUpdates + BonusGate.LastLaunchUpdate < ChaseStageDurationBase + Level && _StageDurationInUpdates % BonusGate.FrequencyModulator < 1)
                            StartGate = true;
                    }
                    // Stage time runs during a freeze too, but not during the phase interval or
                    // while held.
                    _StageDurationInUpdates++;
                    _TimeFreezeUpdatesRemaining = Math.Max(0, --_TimeFreezeUpdatesRemaining);
                }
            }
            // Strictly greater: a score of exactly 15000 awards nothing. Thresholds are 15000,
            // 40000, 65000 and so on, with at most one life per update.
            if (Score > _NextExtraLifeScore)
            {
                Lives++;
                _NextExtraLifeScore += ExtraLifeScoreIncrementer;
                AudioHandler.PlaySound("ExtraLife");
            }
                
        }

        /// <summary>
        /// Key names must match RecoverFromRestore. Level style is saved as its int value.
        /// </summary>
        public override void PrepareForStorage()
        {
            base.PrepareForStorage();
            AddStoredSetting("SW_Shoot_B", _SwarmBaseShotChance);
            AddStoredSetting("SW_Shoot_C", _SwarmCurrentShotChance);
            AddStoredSetting("SW_Form_B", _FormationBaseChance);
            AddStoredSetting("SW_Form_C", _FormationCurrentChance);
            AddStoredSetting("SW_Wave_B", _WaveBaseChance);
            AddStoredSetting("SW_Wave_C", _WaveCurrentChance);
            AddStoredSetting("OneUpAt", _NextExtraLifeScore);
            AddStoredSetting("StageUD", _StageDurationInUpdates);
            AddStoredSetting("InterP", _BetweenPhases);
            AddStoredSetting("NextPUD", _UpdatesUntilNextPhase);
            AddStoredSetting("FreezeUD", _TimeFreezeUpdatesRemaining);
            AddStoredSetting("LvlStyle", Convert.ToInt32(_LevelStyle));
            AddStoredSetting("ShotMod", _ShootChanceModifier);
            AddStoredSetting("Lives", Lives);
            AddStoredSetting("Score", Score);
            AddStoredSetting("Level", Level);
            AddStoredSetting("Bonus", AccumulatedBonus);
            AddStoredSetting("PTHeld", PhaseTimerHeld);
            AddStoredSetting("SwarmCount", SwarmsInLevel);
            AddStoredSetting("BossDead", BossKilled);
        }

        public override void RecoverFromRestore()
        {
            base.RecoverFromRestore();
            _SwarmBaseShotChance = GetStoredSetting<int>("SW_Shoot_B");
            _SwarmCurrentShotChance = GetStoredSetting<int>("SW_Shoot_C");
            _FormationBaseChance = GetStoredSetting<int>("SW_Form_B");
            _FormationCurrentChance = GetStoredSetting<int>("SW_Form_C");
            _WaveBaseChance = GetStoredSetting<int>("SW_Wave_B");
            _WaveCurrentChance = GetStoredSetting<int>("SW_Wave_C");
            _NextExtraLifeScore = GetStoredSetting<int>("OneUpAt");
            _StageDurationInUpdates = GetStoredSetting<int>("StageUD");
            _BetweenPhases = GetStoredSetting<bool>("InterP");
            _UpdatesUntilNextPhase = GetStoredSetting<int>("NextPUD");
            _TimeFreezeUpdatesRemaining = GetStoredSetting<int>("FreezeUD");
            _LevelStyle = (LevelType)GetStoredSetting<int>("LvlStyle");
            _ShootChanceModifier = GetStoredSetting<float>("ShotMod");
            Lives = GetStoredSetting<int>("Lives");
            Score = GetStoredSetting<int>("Score");
            Level = GetStoredSetting<int>("Level");
            AccumulatedBonus = GetStoredSetting<int>("Bonus");
            PhaseTimerHeld = GetStoredSetting<bool>("PTHeld");
            SwarmsInLevel = GetStoredSetting<int>("SwarmCount");
            BossKilled = GetStoredSetting<bool>("BossDead");
            // Pulse flags are cleared so a restore does not replay an event.
            StartPhase = false;
            SwarmerShooting = false;
            StartAttack = false;
            StartGate = false;
        }

        /// <summary>
        /// Resets stage state for level advancement
        /// </summary>
        public void SetForLevelStart()
        {
            // SetLevelMetrics must come first because SwarmsInLevel depends on the new LevelStyle.
            // Normal levels get 2 + Level % 4 swarms, which is 2 or 3.
            SetLevelMetrics();
            ResetEnemyActionChances();
            if (LevelStyle == LevelType.Normal)
                SwarmsInLevel = 2 + (Level % 4);
            else
                SwarmsInLevel = 0;

            // Every level opens with a 75-update interval before attacks begin.
            _BetweenPhases = true;
            _UpdatesUntilNextPhase = UpdatesBetweenPhases;
            _TimeFreezeUpdatesRemaining = 0;
            BossKilled = false;
            _StageDurationInUpdates = 0;
            AccumulatedBonus = 0;
        }

        /// <summary>
        /// Derives the row cell counts and row enemy types of the enemy swarm from the level and
        /// the number of swarms in the level
        /// </summary>
        public void CreateSwarmParameters()
        {
            // Depends on Level and SwarmsInLevel, so call after SetForLevelStart. At least two
            // rows are needed, because the type-zero fallback takes a modulus by Count - 1.
            bool TypeZeroRowFound = false;
            _SwarmRowCellCounts.Clear();
            _SwarmRowEnemyTypes.Clear();
            // The modulus binds before the addition: 6 + ((Level * (SwarmsInLevel + 1)) % 4).
            _SwarmRowCellCounts.Add(SwarmBaseRows + (Level * (SwarmsInLevel + 1)) % 4);
            for (int i = 1; i < (SwarmBaseRows - SwarmsInLevel) + ((Level % 4) * 2); i++)
                _SwarmRowCellCounts.Add(_SwarmRowCellCounts[i - 1] + (i % (SwarmsInLevel + SwarmBaseRows) - ((Level % i) - 1)));
            // Taking % 10 first means results fall in 6..9. Example: level 0 with 2 swarms builds
            // 6, 8, 11, 15, which become 6, 8, 6, 6.
            for (int i = 0; i < _SwarmRowCellCounts.Count; i++)
                    _SwarmRowCellCounts[i] = (int)MathHelper.Clamp(_SwarmRowCellCounts[i] % SwarmRowMaxCells, SwarmRowMinCells, SwarmRowMaxCells);

            // The top row's type is always 1..7, while later rows take 0..7. For the same example,
            // this gives types 5, 7, 1, 3.
            _SwarmRowEnemyTypes.Add((_SwarmRowCellCounts[_SwarmRowCellCounts.Count - 1] + Level -  SwarmsInLevel) % 7 + 1);
            for (int i = 1; i < _SwarmRowCellCounts.Count; i++)
            {
                _SwarmRowEnemyTypes.Add(Math.Abs(_SwarmRowEnemyTypes[i - 1] - (Level * i) + SwarmsInLevel) % 8);
                TypeZeroRowFound |= _SwarmRowEnemyTypes[i] < 1;
            }
            // At least one row below the top is forced to type 0. In the example, row |5 % 3| + 1
            // = 3 becomes 0, giving 5, 7, 1, 0.
            if (!TypeZeroRowFound)
                _SwarmRowEnemyTypes[Math.Abs((_SwarmRowEnemyTypes[0] - (Level * SwarmsInLevel)) % (_SwarmRowCellCounts.Count - 1)) + 1] = 0;
        }

        /// <summary>
        /// Resets the counter before next shot checks to permit the swarm to attack
        /// </summary>
        public void ResetEnemyActionChances()
        {
            _SwarmCurrentShotChance = _SwarmBaseShotChance;
            _FormationCurrentChance = _FormationBaseChance;
            _WaveCurrentChance = _WaveBaseChance;
            SwarmerShooting = false;
            StartAttack = false;
        }
        
        /// <summary>
        /// Removes the spent powerup thresholds from the accumulated bonus
        /// </summary>
        public void ResetPowerUpState()
        {
            // Leaves a positive bonus between 1 and the threshold, so ReadyForPowerUp's strict
            // test turns false. Example: 2 thresholds leaves exactly 1 threshold.
            while (AccumulatedBonus > BonusShip.ScoreBase + (BonusShip.ScoreMod * Level))
                AccumulatedBonus -= BonusShip.ScoreBase + (BonusShip.ScoreMod * Level);
        }
        
        public void FreezeTime()
        {
            // Restarts the freeze at 150 updates rather than adding to what remains.
            _TimeFreezeUpdatesRemaining = TimeFreezeDuration;
        }

        public void StartPhaseInterval()
        {
            _BetweenPhases = true;
            _UpdatesUntilNextPhase = GameData.UpdatesBetweenPhases;
        }

        /// <summary>
        /// Sets the stage metrics based on which stage type the level meets
        /// </summary>
        private void SetLevelMetrics()
        {
            // The modifier divides the base shot countdown: 0.33 lengthens it (fewer shots in
            // chase), 1.25 shortens it (more shots in boss levels).
            switch (Level % LevelTypeModulator)
            {
                case ChaseLevelModuloValue:
                    _LevelStyle = LevelType.Chase;
                    _ShootChanceModifier = 0.33f;
                    break;
                case BossLevelModuloValue:
                    _LevelStyle = LevelType.Boss;
                    _ShootChanceModifier = 5f / 4f;
                    break;
                default:
                    _LevelStyle = LevelType.Normal;
                    _ShootChanceModifier = 1f;
                    break;
            }
        }

        /// <summary>
        /// Saved games store these as ints, so changing the values alters how existing saves
        /// restore.
        /// </summary>
        public enum LevelType : int { Normal = 0, Chase = 1, Boss = 2 }
    }
}
