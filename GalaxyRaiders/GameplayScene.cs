/*
 * Runs one play session of the shooter. Each unpaused Update advances the shared game data, then
 * moves and collides the player, the bullets, the enemies and the bonus objects. It then fires new
 * shots, launches attacks and advances level phases. Three level styles, Normal, Chase and Boss,
 * decide whether the swarm grid, the waves and gates, or the boss rings position the swarmers.
 * Bullets, swarmers, formations, waves and markers live in pools that reuse a free entry before
 * growing. On tombstone the object collection is written to a state file; the next initialization
 * recreates objects by their saved name prefixes, restores their settings and resumes the session
 * paused.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using TelleFen;
using Tellenex.ArcadeCollection;

namespace GalaxyRaiders
{
    /// <summary>
    /// This scene represents all the action we do in the game
    /// </summary>
    public class GameplayScene :RaidersSceneBase
    {
        /// <summary>
        /// Number of draw passes in Draw. Every object is given each pass index from 0 to 4 and
        /// decides for itself what to draw in that pass; passes 1 and 3 use additive blending.
        /// </summary>
        private const int LayerCount = 5;
        /// <summary>
        /// Set by EndGame so that HandleTombstone skips saving game state after a deliberate exit;
        /// Reset clears it again for the next session.
        /// </summary>
        private bool _CleanExitCall;

        // Scene objects:
        private Background _Background;
        /// <summary>
        /// Player ship; its State (InPlay, Dying, ExitingPlay) drives most phase decisions in this
        /// scene.
        /// </summary>
        private Player _Player;
        private StatusPanel _StatusPanel;
        /// <summary>
        /// Input wrapper that supplies the move offset, shoot presses and touches read each frame.
        /// </summary>
        private Controller _Controller;
        /// <summary>
        /// Grid that positions swarmers in Normal levels and supplies wingmen and the cleared test.
        /// </summary>
        private SwarmController _Swarm;
        /// <summary>
        /// Entry and attack formations for Normal and Boss levels; a formation's index in this list
        /// is the one StartFormation uses, and it also sets that formation's entry delay.
        /// </summary>
        private List<Formation> _Formations;
        /// <summary>
        /// Attack paths for Chase levels; a free wave is reset and reused before a new one is
        /// appended.
        /// </summary>
        private List<Wave> _Waves;
        /// <summary>
        /// Boss encounter; its rings of cells position the drones while the boss is alive.
        /// </summary>
        private BossController _Boss;
        /// <summary>
        /// Fixed pool of Bullet.MaximumOnScreen bullets shared by the player and the enemies;
        /// FiredBy tells which side a bullet belongs to, and free slots are found with
        /// DrawableObject.GetFirstAvailable.
        /// </summary>
        private Bullet[] _Bullets;
        /// <summary>
        /// Grows on demand and is cleared by StartLevel and StartNextSwarm; entries are named
        /// "Swarmer" plus the list count, and the restore path matches on that prefix.
        /// </summary>
        private List<Swarmer> _Swarmers;
        /// <summary>
        /// Floating score markers, reused through StartBonusMarker.
        /// </summary>
        private List<BonusMarker> _BonusMarkers;
        private BonusShip _BonusShip;
        private BonusPod _BonusPod;
        /// <summary>
        /// Chase-level gates; a new one is appended for each gate drop, and all of them are counted
        /// at level end for the gate bonus.
        /// </summary>
        private List<BonusGate> _Gates;

        // Particle stuff used for various effects
        private ParticleHandler _Particles;
        /// <summary>
        /// Handle of the particle emitter for the player's engine flame, or -1 when no flame is
        /// running; every place that deactivates the emitter sets this back to -1.
        /// </summary>
        private int _PlayerEngineSystemIndex;

        // Pause dialog and support
        private PauseDialog _PauseDialog;
        /// <summary>
        /// While true, Update only advances the pause dialog, and Draw overlays the dialog on the
        /// frozen scene.
        /// </summary>
        public bool Paused { get; set; }

        #region Construction and Initialization

        /// <summary>
        /// Constructor
        /// </summary>
        public GameplayScene(Raiders Owner) :base(Owner)
        {
            // Only builds the objects; texture and font dependent setup waits for
            // CompleteInitialization.
            _Swarmers = new List<Swarmer>();
            _Formations = new List<Formation>();
            _Waves = new List<Wave>();
            _Particles = new ParticleHandler(this);
            _Background = new Background(this);
            _Player = new Player(this, "Player");
            _Controller = new Controller(this);
            _Swarm = new SwarmController(this);
            _StatusPanel = new StatusPanel(this);
            // The bullet pool is filled once here, each bullet receiving its slot index, and is
            // never resized.
            _Bullets = new Bullet[Bullet.MaximumOnScreen];
            
            for (int i = 0; i < Bullet.MaximumOnScreen; i++)
                _Bullets[i] = new Bullet(this, i);

            _BonusMarkers = new List<BonusMarker>();
            _BonusShip = new BonusShip(this);
            _BonusPod = new BonusPod(this);
            _Gates = new List<BonusGate>();
            _Boss = new BossController(this);
            _PlayerEngineSystemIndex = -1;
            // The dialog reports the button that closed it through HandlePauseDialogClose.
            _PauseDialog = new PauseDialog(this, HandlePauseDialogClose);
            _CleanExitCall = false;
        }

        /// <summary>
        /// Create objects that this scene will need to manage it's state
        /// </summary>
        public override void CompleteInitialization()
        {
            // All objects are initialized before CheckAndRestoreTombstonedGame, so restored
            // settings land on objects that are already set up.
            _Controller.Initialize();
            _Player.Initialize();
            _StatusPanel.Initialize();
            for (int i = 0; i < Bullet.MaximumOnScreen; i++)
                _Bullets[i].Initialize();
            _BonusShip.Initialize();
            _BonusPod.Initialize();
            _Boss.Initialize();
            // The dialog is built from the white pixel texture, the shared button texture and the
            // Neuropol font.
            _PauseDialog.Initialize(TextureHandler.WhitePixel,
                TextureHandler.Textures["LACC_Button"],
                Owner.Content.Load<SpriteFont>("_Tellenex Arcade\\Neuropol"));
            // If a saved state loads, this sets Owner.StartingSceneName to "GameplayScene", which
            // Reset reads to resume paused instead of starting a new game.
            CheckAndRestoreTombstonedGame();
            base.CompleteInitialization();
        }

        #endregion

        #region Update and drawing

        /// <summary>
        /// Manage input and then make additional subsystem updates as needed
        /// </summary>
        public override void Update(GameTime gameTime)
        {
            // Everything in this branch is skipped while paused, so enemies, bullets and timers
            // all stand still behind the dialog.
            if (!Paused)
            {
                // Game data, particles, panel and controller are advanced before any of their
                // flags or input are read this frame.
                CurrentGame.Update();
                _Particles.Update();
                _StatusPanel.Update();
                _Controller.Update();

                // Handle starting new game
                if (CurrentGame.GameOver && this._Player.ReadyForRebirth && 
                        (_Controller.TouchRegistered || this.Input.BackButtonTapped))
                    EndGame(true);

                // Handle backbutton
                else if (this.Input.BackButtonTapped && _PauseDialog.State == Dialog.DialogState.Closed)
                {
                    // A back tap during play pauses, but only when the dialog is fully closed.
                    this.Paused = true;
                    _PauseDialog.Activate();
                }

                // Update objects
                _Background.Update(CurrentGame.LevelStyle == GameData.LevelType.Chase && !CurrentGame.LevelComplete);
                // The controller's horizontal offset is handed to the player before the player
                // updates, so this frame's movement uses this frame's input.
                _Player.XStep = _Controller.MoveOffset;
                _Player.Update();

                // Releases the phase timer that HandlePlayerDeath and level completion hold, once
                // the player is back in play.
                if (CurrentGame.PhaseTimerHeld == true && _Player.State == Player.PlayState.InPlay)
                    CurrentGame.PhaseTimerHeld = false;

                // Runs after the player update so the flame emitter follows the player's new
                // position.
                UpdatePlayerEngineTrail();

                // Player collisions are tested before the bullets move this frame.
                CheckAndHandlePlayerCollisions();
                // While time is frozen only player bullets move, but collisions are still tested
                // for every slot, so a frozen enemy bullet can still hit the player.
                for (int i = 0; i < Bullet.MaximumOnScreen; i++)
                {
                    if(CurrentGame.TimeFrozen==false || _Bullets[i].FiredBy==Bullet.Shooter.Player)
                        _Bullets[i].Update();
                    // Collision is tested for every slot each frame, active or not.
                    CheckAndHandleBulletCollisions(_Bullets[i]);
                }

                // A time freeze stops the swarm grid, waves, gates, boss, swarmers and formations
                // entirely.
                if (!CurrentGame.TimeFrozen)
                {
                    if (CurrentGame.LevelStyle == GameData.LevelType.Normal)
                    {
                        // The limits are recomputed from the active swarmers before the swarm grid
                        // moves.
                        SetSwarmOuterLimits();
                        _Swarm.Update();
                    }

                    if (CurrentGame.LevelStyle == GameData.LevelType.Chase)
                    {
                        // Only running waves are advanced; every gate is updated regardless.
                        for (int i = 0; i < _Waves.Count; i++)
                            if (_Waves[i].Running)
                                _Waves[i].Update();

                        for (int i = 0; i < _Gates.Count; i++)
                            _Gates[i].Update();
                    }

                    // The boss moves before the swarmer loop reads its cell positions.
                    if (CurrentGame.LevelStyle == GameData.LevelType.Boss)
                        _Boss.Update();

                    // Active swarmers take their home cell from the swarm grid in Normal levels or
                    // from the boss rings while the boss lives. Every swarmer, active or not, is
                    // updated and checked for ReadyToRegenerate.
                    for (int i = 0; i < _Swarmers.Count; i++)
                    {
                        if (_Swarmers[i].Active==true)
                        {
                            if (CurrentGame.LevelStyle == GameData.LevelType.Normal)
                                _Swarmers[i].SwarmCellPosition = _Swarm.CellCurrentPosition(_Swarmers[i].SwarmRow, _Swarmers[i].SwarmCell);
                            else if (CurrentGame.LevelStyle == GameData.LevelType.Boss && CurrentGame.BossKilled==false)
                                _Swarmers[i].SwarmCellPosition = _Boss.CellCurrentPosition(_Swarmers[i].SwarmRow, _Swarmers[i].SwarmCell);
                        }
                        _Swarmers[i].Update();
                        if (_Swarmers[i].ReadyToRegenerate)
                        {
                            // A regenerated swarmer re-enters through an entry formation with no
                            // wingmen; when no formation is free, GetFirstAvailable returns -1 and
                            // StartFormation appends a new one.
                            StartFormation(i, Formation.GetFirstAvailable(_Formations), 0, true);
                            _Swarmers[i].Visible = true;
                            _Swarmers[i].Active = true;
                        }
                    }
                    for (int i = 0; i < _Formations.Count; i++)
                        _Formations[i].Update();
                }

                // The marker list is copied to an array because UpdateList takes an array.
                MobileObject.UpdateList(_BonusMarkers.ToArray());

                // A bonus ship is launched only when neither the ship nor its pod is active; the
                // power-up state is then reset so the ship launches once per earned power-up.
                if (CurrentGame.ReadyForPowerUp && !_BonusShip.Active && !_BonusPod.Active)
                {
                    _BonusShip.Activate();
                    this.CurrentGame.ResetPowerUpState();
                }
                _BonusShip.Update();
                _BonusPod.Update();

                // These checks run after all movement and collisions, so they act on this frame's
                // final state.
                CheckAndHandleNewShotsFiring();
                CheckAndHandleEnemyAttackStart();
                CheckAndHandleSpecialEvents();
                CheckAndHandleTimedEvents();
            }
            else
            {
                // While paused only the dialog advances; game objects and timers are left
                // untouched.
                this._PauseDialog.Update();

                // Handle backbutton
                if (this.Input.BackButtonTapped && _PauseDialog.State == Dialog.DialogState.Displaying)
                    _PauseDialog.Deactivate("Continue");
            }
            // The base update runs whether or not the scene is paused.
            base.Update(gameTime);
        }

        /// <summary>
        /// Draw the current state to the screen
        /// </summary>
        public override void Draw(GameTime gameTime)
        {
            // Each pass opens its own front-to-back batch, and every object is offered every
            // layer, so which layer an object appears in is decided inside its Draw.
            for (int j = 0; j < LayerCount; j++)
            {
                // Bullets and stars render with additive blending
                if (j == 1 || j == 3)
                    this.SpriteRenderer.Begin(SpriteSortMode.FrontToBack, BlendState.Additive);
                else
                    this.SpriteRenderer.Begin(SpriteSortMode.FrontToBack, BlendState.AlphaBlend);

                _Controller.Draw(j);
                _StatusPanel.Draw(j);
                _Background.Draw(j);
                _Player.Draw(j);
                DrawableObject.DrawList(_Bullets, j);
                // The swarmer and marker lists are copied to arrays because DrawList takes an
                // array.
                DrawableObject.DrawList(_Swarmers.ToArray(), j);
                DrawableObject.DrawList(_BonusMarkers.ToArray(), j);
                _BonusShip.Draw(j);
                _BonusPod.Draw(j);
                for (int i = 0; i < _Gates.Count; i++)
                    _Gates[i].Draw(j);
                _Boss.Draw(j);
                _Particles.Draw(j);

                this.SpriteRenderer.End();
            }
            // The dialog is drawn after the last batch ends, so it sits on top of every layer.
            if (Paused == true)
                _PauseDialog.Draw();
            base.Draw(gameTime);
        }

        #endregion

        #region Actions on scene transfers

        /// <summary>
        /// Grab inputs from last tombstone if present, activate accelerometer
        /// </summary>
        public override void Reset()
        {
            // Tilt input is configured and started only when the accelerometer control method is
            // selected; EndGame stops it again.
            if (Config.ControlMethod == Controller.Method.Accelerometer)
            {
                this.Input.TiltSensitivity = Config.AccelerometerSensitivity;
                this.Input.CalibrateAccelerometer(Config.AccelerometerZeroPoint);
                this.Input.StartAccelerometer();
            }
            // A fresh Reset always re-enables saving on tombstone.
            _CleanExitCall = false;
            _Controller.Reset();
            _Background.Reset();
            // "GameplayScene" here means CheckAndRestoreTombstonedGame just loaded a saved
            // session. The name is set back to "TitleScene" so a later Reset starts a new game,
            // and the resumed game opens paused.
            if (Owner.StartingSceneName == "GameplayScene")
            {
                // Restart from pause/tombstone
                Owner.StartingSceneName = "TitleScene";
                Paused = true;
                _PauseDialog.Activate();
                // A flame emitter is started again when the player is dying, exiting, or in play
                // during a Chase level.
                if (this._Player.State == Player.PlayState.Dying || this._Player.State == Player.PlayState.ExitingPlay ||
                        (this._Player.State == Player.PlayState.InPlay && this.CurrentGame.LevelStyle == GameData.LevelType.Chase))
                    _PlayerEngineSystemIndex = _Particles.InitiateFlameBurst("FX_Fireball", 1, 5, this._Player.Position + new Vector2(0, this._Player.FrameSize.Y / 2),
                        MathHelper.PiOver2, true);
            }
            else
            {
                // Start new game
                Paused = false;
                // New-game path: old particles are shut down and every object and pool is reset
                // before base.Reset, then the game data is set for a new game before the first
                // level starts.
                _Particles.Shutdown();
                _StatusPanel.Reset();
                _Player.Reset();
                _Boss.Reset();
                DrawableObject.ResetList(_Bullets);
                DrawableObject.ResetList(_Swarmers.ToArray());
                _BonusShip.Reset();
                _BonusPod.Reset();
                base.Reset();
                CurrentGame.SetForGameStart();
                StartLevel();
            }
        }


        /// <summary>
        /// Store interesting objects in tombstone
        /// </summary>
        public override void HandleTombstone()
        {
            // Saving is skipped after EndGame, so a finished or quit game is not resumed later.
            if (!_CleanExitCall)
                FileHandler.StoreCollectionAsFile("Tellenex_Raiders_GameState", "Tellenex_Raiders_GameState");
            base.HandleTombstone();
        }

        #endregion

        #region Public methods for running the game
        
        /// <summary>
        /// Get things ready for the next zone
        /// </summary>
        public void StartLevel()
        {
            // Per-level pools are emptied, but the bullet pool keeps its entries.
            CurrentGame.SetForLevelStart();
            _Swarmers.Clear();
            _Formations.Clear();
            _Waves.Clear();
            _Gates.Clear();
            // Shows "Ready?" with a duration of 150.
            _StatusPanel.SetPromptDisplayed("Ready?", 150);
            // A level start passes false so the player keeps bullets and shield, while a rebirth
            // after death passes true.
            StartNewPlayerLife(false);
        }

        #endregion

        #region Checks evaluated each update frame

        /// <summary>
        /// Check the scene timer and see if any of the events need to start
        /// </summary>
        private void CheckAndHandleTimedEvents()
        {
            // At a phase start, a completed level holds the phase timer; otherwise a Normal level
            // spawns its next swarm.
            if (CurrentGame.StartPhase)
            {
                if (CurrentGame.LevelComplete)
                    CurrentGame.PhaseTimerHeld = true;
                else if (CurrentGame.LevelStyle == GameData.LevelType.Normal)
                    StartNextSwarm();
            }

            // See if the current phase or level is done
            if (CurrentGame.LevelStyle == GameData.LevelType.Normal && !CurrentGame.BetweenPhases && _Swarm.Cleared(_Swarmers))
            {
                if (!CurrentGame.PhaseTimerHeld)
                    CurrentGame.StartPhaseInterval();
            }

            // Game over or just waiting for events, either way quit
            if (CurrentGame.GameOver)
                return;

            // Either start a new player or advance to the next phase, depending
            if (_Player.ReadyForRebirth)
                StartNewPlayerLife(true);
            else if (CurrentGame.PhaseTimerHeld && CurrentGame.LevelComplete && _Player.State == Player.PlayState.InPlay)
                EndLevel();
            else if (_Player.CompletedExit)
            {
                // The level number is raised before StartLevel so the new level's setup uses it.
                CurrentGame.Level++;
                StartLevel();
            }
        }

        /// <summary>
        /// Checks to see if any bullets need to be started
        /// </summary>
        private void CheckAndHandleNewShotsFiring()
        {
            // New shot by the player?
            if (_Controller.ShootButtonJustPressed && !_StatusPanel.DisplayingBonusLevelResults &&
                    !CurrentGame.BossKilled && _Player.Visible && _Player.State==Player.PlayState.InPlay)
            {
                // The player fires only when a bullet slot is free and the number of bullets
                // marked as fired by the player is below BulletsAvailable; with BulletsAvailable 2
                // and two player bullets in the pool, the shot is refused.
                int playerCount = 0;
                int index = DrawableObject.GetFirstAvailable(_Bullets);
                for (int i = 0; i < Bullet.MaximumOnScreen; i++)
                    if (_Bullets[i].FiredBy == Bullet.Shooter.Player)
                        playerCount++;
                if (index > -1 && playerCount < _Player.BulletsAvailable)
                {
                    // The shot starts at the player's gun offset and travels straight up at
                    // Bullet.Speed.
                    _Bullets[index].Activate(_Player.Position + _Player.GunPosition, new Vector2(0, -Bullet.Speed), Bullet.Shooter.Player);
                    AudioHandler.PlaySound("PlayerShoot");
                }
            }

            // New shot by swarmer?
            if (CurrentGame.SwarmerShooting)
            {
                // An enemy shot needs both a free bullet slot and a swarmer index from
                // GetRandomAvailable; a -1 from either skips the shot. The bullet travels straight
                // down.
                int bulletIndex = DrawableObject.GetFirstAvailable(_Bullets);
                int swarmerIndex = DrawableObject.GetRandomAvailable(_Swarmers.ToArray());
                if (bulletIndex > -1 && swarmerIndex > -1)
                {
                    _Bullets[bulletIndex].Activate(_Swarmers[swarmerIndex].Position + _Swarmers[swarmerIndex].GunPosition,
                        new Vector2(0, Bullet.Speed), Bullet.Shooter.Enemy);
                    AudioHandler.PlaySound("SwarmerShoot");
                }
            }
        }

        /// <summary>
        /// Determines if the swarm members have exceeded the current playfield limits
        /// </summary>
        private void SetSwarmOuterLimits()
        {
            // Left starts at the screen width and right at 0, so with no active swarmers the
            // limits stay crossed. Otherwise each active cell widens them by 16 on its side; cells
            // at x 100 and 300 give left 84 and right 316.
            float left = TelleFen.Constants.ScreenWidth;
            float right = 0;
            for (int i = 0; i < this._Swarmers.Count; i++)
            {
                if (this._Swarmers[i].Active == true)
                {
                    left = MathHelper.Min(left, this._Swarm.CellCurrentPosition(this._Swarmers[i].SwarmRow, this._Swarmers[i].SwarmCell).X - 16);
                    right = MathHelper.Max(right, this._Swarm.CellCurrentPosition(this._Swarmers[i].SwarmRow, this._Swarmers[i].SwarmCell).X + 16);
                }
            }
            _Swarm.LeftSideLimit = left;
            _Swarm.RightSideLimit = right;
        }

        /// <summary>
        /// Determine if the player had any hits from swarmers
        /// </summary>
        private void CheckAndHandlePlayerCollisions()
        {
            // Shield hits against swarmers and bullets are tested before the ship's own collisions
            // with swarmers and the pod.
            _Player.CheckShieldCollisions(_Swarmers.ToArray());
            _Player.CheckShieldCollisions(_Bullets);
            _Player.HandleCollision(_Swarmers.ToArray());
            _Player.HandleCollision(_BonusPod);
            // Gates are tested only in Chase levels.
            if (this.CurrentGame.LevelStyle == GameData.LevelType.Chase)
            {
                for (int i = 0; i < this._Gates.Count; i++)
                    _Gates[i].CheckCollision(_Player);
            }
        }

        /// <summary>
        /// Determine if a shot hit a target
        /// </summary>
        /// <param name="BulletToTest"></param>
        private void CheckAndHandleBulletCollisions(Bullet BulletToTest)
        {
            // Player bullets are tested against swarmers, the bonus ship and the boss; enemy
            // bullets are tested only against the player.
            if (BulletToTest.FiredBy == Bullet.Shooter.Player)
            {
                BulletToTest.HandleCollision(_Swarmers.ToArray());
                BulletToTest.HandleCollision(_BonusShip);
                _Boss.HandleCollision(BulletToTest);
            }
            if (BulletToTest.FiredBy == Bullet.Shooter.Enemy)
                BulletToTest.HandleCollision(_Player);
        }

        /// <summary>
        /// Determine if any swarmer should start a new attacking formation or wave
        /// </summary>
        private void CheckAndHandleEnemyAttackStart()
        {
            if (CurrentGame.StartAttack)
            {
                // Swarm, one formation at a time max
                if (CurrentGame.LevelStyle == GameData.LevelType.Normal)
                {
                    // In a Normal level the candidate must be able to lead, unless no leaders
                    // remain, and must still sit in the swarm. The number of running formations
                    // must also be below Formation.MaximumRunningInGame.
                    int index = DrawableObject.GetRandomAvailable(_Swarmers.ToArray());
                    if (index > -1 && (_Swarmers[index].CanLeadFormation || _Swarm.NoLeadersLeft(_Swarmers)) && _Swarmers[index].AttachedToSwarm &&
                            Formation.RunningFormationCount(_Formations) < Formation.MaximumRunningInGame)
                    {
                        // A free formation is reused; otherwise one is appended, named with its
                        // index.
                        int formIndex = Formation.GetFirstAvailable(_Formations);
                        if (formIndex < 0)
                        {
                            formIndex = _Formations.Count;
                            _Formations.Add(new Formation(this, "Form" + formIndex.ToString()));
                        }
                        // An attack formation takes up to Formation.MaximumSupportUnits wingmen.
                        StartFormation(index, formIndex, Formation.MaximumSupportUnits, false);
                        AudioHandler.PlaySound("FormationStart");
                    }
                }

                // Chase -- always start a new wave
                if (CurrentGame.LevelStyle == GameData.LevelType.Chase)
                {
                    // A Chase level launches a wave on every attack signal; the swarmer type is
                    // GetNextRandom(7) plus 1.
                    int NextWaveType = Utility.GetNextRandom(7) + 1;
                    int newFormationIndex = Wave.GetFirstAvailable(_Waves);
                    if (newFormationIndex < 0)
                    {
                        newFormationIndex = _Waves.Count;
                        _Waves.Add(new Wave(this, "Wave" + newFormationIndex.ToString()));
                    }
                    else
                        _Waves[newFormationIndex].Reset();
                    // Each wave takes CurrentGame.WaveSwarmerCount swarmers.
                    StartWave(NextWaveType, newFormationIndex, CurrentGame.WaveSwarmerCount);
                }
            }
        }

        #endregion
        #region Events that call one or more other routines

        /// <summary>
        /// Attach a swarmer as lead for a new formation and add necessary wingmen as set by game data
        /// </summary>
        /// <param name="LeadSwarmerIndex">Which swarmer leads</param>
        /// <param name="FormationIndex">Which formation will be used</param>
        /// <param name="WingManCount">How many extra escorts</param>
        private void StartFormation(int LeadSwarmerIndex, int FormationIndex, int WingManCount, bool IsEntryFormation)
        {
            // A negative index appends a new formation, which lets callers pass
            // GetFirstAvailable's -1 straight through.
            if (FormationIndex < 0)
            {
                FormationIndex = _Formations.Count;
                _Formations.Add(new Formation(this, "Form" + FormationIndex.ToString()));
            }
            // Entry formations are staggered by index: formation 3 waits 3 ×
            // DelayBetweenEntryFormations. Attack formations instead get a fresh path in the
            // attack zone.
            if(IsEntryFormation)
                _Formations[FormationIndex].SetForLevelEntry(FormationIndex * Formation.DelayBetweenEntryFormations);
            else
                _Formations[FormationIndex].CreatePath(Formation.AttackPathDistance, AttackPath.AttackZoneTopY, AttackPath.AttackZoneHeight);
            this.AttachSwarmerToAttackPath(_Formations[FormationIndex], _Swarmers[LeadSwarmerIndex], 
                IsEntryFormation);
            if (WingManCount > 0)
            {
                // GetWingman can return null, in which case that slot is skipped and the formation
                // flies with fewer escorts.
                for (int i = 0; i < WingManCount; i++)
                {
                    Swarmer wingman = _Swarm.GetWingman(_Swarmers, LeadSwarmerIndex);
                    if (wingman != null)
                        this.AttachSwarmerToAttackPath(_Formations[FormationIndex], wingman, 
                            IsEntryFormation);
                }
            }
        }

        /// <summary>
        /// Add a new swarmer wave to the game parameter
        /// </summary>
        /// <param name="SwarmerType"></param>
        /// <param name="NextWaveIndex"></param>
        /// <param name="SwarmerCount"></param>
        private void StartWave(int SwarmerType, int NextWaveIndex, int SwarmerCount)
        {
            // The wave path is built with a top of 100 and a height of 400.
            _Waves[NextWaveIndex].CreatePath(Wave.AttackPathDistance, 100, 400);
            for (int j = 0; j < SwarmerCount; j++)
            {
                Swarmer newSwarmer;
                // Each wave swarmer reuses a free pool entry or is appended with the next
                // "Swarmer" name.
                int swarmIndex = DrawableObject.GetFirstAvailable(_Swarmers.ToArray());
                if (swarmIndex < 0)
                {
                    newSwarmer = new Swarmer(this, "Swarmer" + _Swarmers.Count.ToString());
                    _Swarmers.Add(newSwarmer);
                }
                else
                    newSwarmer = _Swarmers[swarmIndex];
                // Every wave swarmer is set to the wave's type at row 1, cell 0.
                newSwarmer.SetTypeAndSwarmPosition(SwarmerType, 1, 0);
                this.AttachSwarmerToAttackPath(_Waves[NextWaveIndex], newSwarmer, true);
            }
        }

        /// <summary>
        /// Do all the housekeeping for linking a swarmer to a path properly.
        /// </summary>
        /// <param name="AttachTo"></param>
        /// <param name="ToAttach"></param>
        private void AttachSwarmerToAttackPath(AttackPath AttachTo, Swarmer ToAttach, bool SetSwarmerRelativeToFirstWaypoint)
        {
            // Only an object whose runtime type is exactly Formation gets the two-argument attach;
            // waves and any other path get the one-argument attach.
            if (AttachTo.GetType() == typeof(Formation))
                ((Formation)AttachTo).AttachSwarmer(ToAttach, SetSwarmerRelativeToFirstWaypoint);
            else
                AttachTo.AttachSwarmer(ToAttach);
            // Detaching from the swarm matters elsewhere: HandleSwarmerDeath pays the path
            // multiplier only for detached swarmers, and CheckAndHandleEnemyAttackStart launches
            // only attached ones.
            ToAttach.AttachedToSwarm = false;
        }

        /// <summary>
        /// Reduce lives by one and start the blowup.
        /// </summary>
        public void HandlePlayerDeath()
        {
            // The death fireball uses the Player death particle settings, and the engine emitter
            // is stopped and its handle cleared.
            _Particles.InitiateFireball("FX_Fireball", 3, _Player.Position, Player.DeathParticles, Player.DeathParticleMinLife, Player.DeathParticleMaxLife);
            _Particles.DeactivateEmitter(_PlayerEngineSystemIndex);
            _PlayerEngineSystemIndex = -1;
            // Lives can drop below zero: from 0 it goes to -1, which shows "Game Over" with a
            // duration of -1. Holding the phase timer stops phase progress until the player is
            // back in play.
            CurrentGame.Lives--;
            CurrentGame.PhaseTimerHeld = true;
            if (CurrentGame.Lives < 0)
                _StatusPanel.SetPromptDisplayed("Game Over", -1);
        }

        /// <summary>
        /// Update score, start a fiery blast.
        /// </summary>
        /// <param name="ToKill"></param>
        /// <param name="AwardScore"></param>
        public void HandleSwarmerDeath(Swarmer ToKill, bool AwardScore)
        {
            if (AwardScore)
            {
                // A kill scores the multiplied value only when the swarmer is detached and its
                // last path is still running. With a base of 50 and a multiplier of 3, the score
                // rises by 150.
                if (ToKill.LastAttackPath != null && ToKill.LastAttackPath.Running && !ToKill.AttachedToSwarm)
                {
                    CurrentGame.Score += ToKill.BaseScoreForKill * ToKill.LastAttackPath.ScoreMultiplier;
                    // The path's remaining count drops by one for each multiplied kill.
                    ToKill.LastAttackPath.RemainingOnPath--;
                    // Multipliers above 1 also add to the accumulated bonus and float a marker;
                    // the example above adds 150 and shows "150".
                    if (ToKill.LastAttackPath.ScoreMultiplier > 1)
                    {
                        CurrentGame.AccumulatedBonus += (ToKill.BaseScoreForKill * ToKill.LastAttackPath.ScoreMultiplier);
                        StartBonusMarker(ToKill.Position, (ToKill.BaseScoreForKill * ToKill.LastAttackPath.ScoreMultiplier).ToString());
                    }
                }
                else
                    CurrentGame.Score += ToKill.BaseScoreForKill;
            }
            // The fireball plays whether or not score is awarded.
            _Particles.InitiateFireball("FX_Fireball", 3, ToKill.Position, Swarmer.DeathParticles, Swarmer.DeathParticleMinLife, Swarmer.DeathParticleMaxLife);

            // Boss encounter hack to regenerate a swarmer that died
            if(this.CurrentGame.LevelStyle==GameData.LevelType.Boss && this.CurrentGame.BossKilled==false)
                ToKill.SetToRegenerate(BossController.SwarmerRegenerationUpdates);

            // Make sure we still have enemies in game
            if (this.CurrentGame.LevelStyle == GameData.LevelType.Normal && this._Swarm.Cleared(_Swarmers) && this.CurrentGame.Lives > -1)
            {
                this._StatusPanel.Reset();
                for(int i=0; i<this._Bullets.Length; i++)
                    if(this._Bullets[i].FiredBy==Bullet.Shooter.Enemy)
                        this._Bullets[i].Reset();
                this.CurrentGame.StartPhaseInterval();
                this.CurrentGame.SwarmsInLevel -= 1;
            }

        }

        /// <summary>
        /// Kill carrier, mark bonus, start fireworks
        /// </summary>
        public void HandleCarrierDeath()
        {
            // The pod drops at the carrier's position with flags for which player power-ups are
            // still available.
            _Particles.InitiateFireball("FX_Fireball", 3, _BonusShip.Position, 25, 4, 10);
            _BonusPod.Activate(this._BonusShip.Position, CurrentGame.BonusPodSpeed, this._Player.BulletPowerUpAvailable, this._Player.ShieldPowerUpAvailable);
            AudioHandler.PlaySound("PodDrop");
        }

        /// <summary>
        /// Store result of player bonus
        /// </summary>
        /// <param name="Bonus"></param>
        public void HandleBonusCollection(BonusPod.PowerType Bonus)
        {
            // Pod bonuses are ignored once the level is complete. AddBullet raises the player's
            // bullet limit, AddShield raises the shield, and FreezeTime shows a prompt for
            // TimeFreezeDuration before freezing time.
            if (!CurrentGame.LevelComplete)
            {
                switch (Bonus)
                {
                    case BonusPod.PowerType.AddBullet:
                        _Player.BulletsAvailable++;
                        break;
                    case BonusPod.PowerType.AddShield:
                        _Player.ActivateShield();
                        break;
                    case BonusPod.PowerType.FreezeTime:
                        AudioHandler.PlaySound("Timer");
                        _StatusPanel.SetPromptDisplayed("Time Freeze!", GameData.TimeFreezeDuration);
                        CurrentGame.FreezeTime();
                        break;
                }
            }
        }

        /// <summary>
        /// Announce boss dead, award points, release the remaining drones
        /// </summary>
        public void HandleBossDeath()
        {
            // Boss score is BaseScore + (Level + 1) × ScoreMultiplier; at level 2 that is
            // BaseScore + 3 × ScoreMultiplier.
            this.CurrentGame.BossKilled = true;
            this.CurrentGame.Score += BossController.BaseScore + ((CurrentGame.Level + 1) * BossController.ScoreMultiplier);

            // Every swarmer is told to leave relative to the boss's x position, and every
            // formation is reset so no drone keeps flying an attack path.
            for (int i = 0; i < _Swarmers.Count; i++)
                _Swarmers[i].ExitBossStage(_Boss.Position.X);
            for (int i = 0; i < _Formations.Count; i++)
                _Formations[i].Reset();

            // ExplosionCount fireballs are placed at random angles on a circle of FireballRadius
            // around the boss, the i-th delayed by i × ExplosionDelay; a larger burst at the boss
            // centre follows.
            for (int i = 0; i < BossController.ExplosionCount; i++)
                _Particles.InitiateFireball("FX_Fireball", 3, _Boss.Position + Utility.AngledNormal(Utility.GetNextRandom(MathHelper.TwoPi)) * _Boss.FireballRadius,
                    BossController.ExplosionParticles, BossController.ExplosionParticleMinLife, BossController.ExplosionParticleMaxLife, BossController.ExplosionDelay * i, "PlayerDeath");
            _Particles.InitiateFireball("FX_Fireball", 3, _Boss.Position, 60, 9, 24, 50, "PlayerDeath");
        }
        #endregion

        #region Subfunctions of bigger check/handle functions
        /// <summary>
        /// Display a floating score marker
        /// </summary>
        /// <param name="Location"></param>
        /// <param name="Display"></param>
        private void StartBonusMarker(Vector2 Location, string Display)
        {
            // A free marker is reused; otherwise a new one is appended to the pool.
            BonusMarker NewMarker = null;
            int index = DrawableObject.GetFirstAvailable(_BonusMarkers.ToArray());
            if (index < 0)
            {
                NewMarker = new BonusMarker(this);
                _BonusMarkers.Add(NewMarker);
            }
            else
                NewMarker = _BonusMarkers[index];
            NewMarker.Position = Location;
            NewMarker.ToDisplay = Display;
        }

        /// <summary>
        /// Look for specific game events that need to start.  Really only exists to manage interesting
        /// events in addition to the normal swarm deployment
        /// </summary>
        private void CheckAndHandleSpecialEvents()
        {
            // Chase mode, drop a gate?
            if (CurrentGame.LevelStyle == GameData.LevelType.Chase)
            {
                // Each gate drop appends a new gate named with the current count; gates are not
                // reused within a level.
                if (!CurrentGame.LevelComplete && !CurrentGame.GameOver && CurrentGame.StartGate)
                {
                    BonusGate NewGate = new BonusGate(this, "Gate" + _Gates.Count.ToString());
                    _Gates.Add(NewGate);
                    NewGate.Start(CurrentGame.BonusGateSpeed, CurrentGame.BonusGateWidth);
                    AudioHandler.PlaySound("GateDrop");
                }

                // The gate tally runs while the panel is not yet showing results and ends by
                // displaying them. Five gates with four passed add 4 × ClearedScore and no life.
                // The extra life needs every gate passed; with no gates, bonusLife stays true and
                // a life is still added.
                if (CurrentGame.LevelComplete && _Player.State == Player.PlayState.InPlay)
                {
                    if (!_StatusPanel.DisplayingBonusLevelResults)
                    {
                        int gatesPassed = 0;
                        bool bonusLife = true;
                        for (int i = 0; i < _Gates.Count; i++)
                        {
                            bonusLife &= _Gates[i].Passed;
                            if (_Gates[i].Passed)
                                gatesPassed++;
                        }
                        CurrentGame.Score += (BonusGate.ClearedScore * gatesPassed);
                        if (bonusLife)
                            CurrentGame.Lives++;
                        _StatusPanel.DisplayGateBonusResults(_Gates.Count, gatesPassed);
                    }
                    else if (_StatusPanel.BonusLevelResultsComplete && _Controller.TouchRegistered && !CurrentGame.PhaseTimerHeld)
                    {
                        CurrentGame.PhaseTimerHeld = true;
                        _StatusPanel.Reset();
                    }
                }
            }

            // Boss mode, start the encounter?
            if (CurrentGame.LevelStyle == GameData.LevelType.Boss)
            {
                // At a boss phase start the boss is activated for the current level and filled
                // with CellRingCount × CellsPerRing drones. Ring 0 uses the boss's swarmer type
                // and the outer rings use type 0; for example, 3 rings of 8 cells make 24 drones.
                if (CurrentGame.StartPhase && !_Boss.Active)
                {
                    _Boss.Activate(CurrentGame.Level);
                    for (int i = 0; i < BossController.CellRingCount; i++)
                    {
                        for (int j = 0; j < BossController.CellsPerRing; j++)
                        {
                            Swarmer Drone = new Swarmer(this, "Swarmer" + _Swarmers.Count.ToString());
                            if (i < 1)
                                Drone.SetTypeAndSwarmPosition(_Boss.SwarmerType, i, j);
                            else
                                Drone.SetTypeAndSwarmPosition(0, i, j);
                            // Drones start exactly on their home cells, so they appear in place
                            // rather than flying in.
                            Drone.Position = _Boss.CellCurrentPosition(i, j);
                            Drone.SwarmCellPosition = _Boss.CellCurrentPosition(i, j);
                            _Swarmers.Add(Drone);
                        }

                    }
                }

                // Once a completed Boss level has no active boss, the timer is held so the
                // level-exit check can run.
                if (CurrentGame.LevelComplete && !_Boss.Active)
                    CurrentGame.PhaseTimerHeld = true;
            }
        }

        #endregion

        #region Actions for tombstone/fast resume handling

        /// <summary>
        /// Pause if fastresume, since method called on wake even without tombstone
        /// </summary>
        public override void HandleFastResume()
        {
            // Deletes the state file so this stale save is not restored later, then opens the
            // pause dialog.
            base.HandleFastResume();
            TelleFen.FileHandler.DeleteFile("Tellenex_Raiders_GameState");
            this.Paused = true;
            _PauseDialog.Activate();
        }

        /// <summary>
        /// If previous state restores itself, add objects as needed and relink them appropriately
        /// </summary>
        private void CheckAndRestoreTombstonedGame()
        {
            // The named objects are created first so that RestoreCollectionSettings has targets
            // for every saved name. Prefix order matters only in that each name goes to the first
            // prefix it matches.
            if (TelleFen.FileHandler.FileExists("Tellenex_Raiders_GameState"))
            {
                if (TelleFen.FileHandler.LoadCollectionSettings("Tellenex_Raiders_GameState") == TelleFen.FileHandler.FileOpenResult.DataLoaded)
                {
                    // Calculate the objects that need to be present
                    foreach (string ObjectName in FileHandler.LastLoadedObjectNames)
                    {
                        if (ObjectName.StartsWith("Swarmer"))
                            _Swarmers.Add(new Swarmer(this, ObjectName));
                        else if (ObjectName.StartsWith("Form"))
                            _Formations.Add(new Formation(this, ObjectName));
                        else if (ObjectName.StartsWith("Wave"))
                            _Waves.Add(new Wave(this, ObjectName));
                        else if (ObjectName.StartsWith("Gate"))
                            this._Gates.Add(new BonusGate(this, ObjectName));
                    }

                    // Now throw everything but the swarm view down onto the new objects
                    FileHandler.RestoreCollectionSettings("Tellenex_Raiders_GameState");
                    // After the restore, swarmers are relinked to their paths: to every wave in
                    // Chase levels, otherwise only to running formations.
                    if (this.CurrentGame.LevelStyle == GameData.LevelType.Chase)
                    {
                        for (int i = 0; i < _Waves.Count; i++)
                            _Waves[i].ReattachSwarmersFollowingRestore(_Swarmers);
                    }
                    else
                    {
                        for (int i = 0; i < this._Formations.Count; i++)
                        {
                            if (this._Formations[i].Running)
                                this._Formations[i].ReattachSwarmersFollowingRestore(this._Swarmers);
                        }
                    }
                    // Reset reads this name and resumes paused instead of starting a new game.
                    this.Owner.StartingSceneName = "GameplayScene";
                }
                // The file is deleted whenever it exists, whether or not its data loaded, so a
                // failed load is not retried.
                TelleFen.FileHandler.DeleteFile("Tellenex_Raiders_GameState");
            }
        }

        #endregion

        #region Methods to set up the next phase for swarms

        /// <summary>
        /// Start a new swarm - currently called between phases for classic mode.
        /// </summary>
        private void StartNextSwarm()
        {
            // A new swarm replaces every swarmer and formation. Rows with no entry in
            // SwarmRowTypes use type 0: cells {8, 10, 10} with types {2} give row 0 type 2 and
            // rows 1 and 2 type 0.
            CurrentGame.ResetEnemyActionChances();
            CurrentGame.CreateSwarmParameters();
            this._Swarm.Reset();
            this._Swarmers.Clear();
            this._Formations.Clear();
            for (int i = 0; i < this.CurrentGame.SwarmRowCells.Length; i++)
            {
                if (i < CurrentGame.SwarmRowTypes.Length)
                    this._Swarm.AddRow(this.CurrentGame.SwarmRowCells[i], this.CurrentGame.SwarmRowTypes[i]);
                else
                    this._Swarm.AddRow(this.CurrentGame.SwarmRowCells[i], 0);
            }
            // Each cell gets a new swarmer placed on its cell and its own entry formation,
            // appended because -1 is passed. Since the formation list was just cleared, swarmer k
            // gets formation k and enters after k × DelayBetweenEntryFormations.
            for (int row = 0; row < this._Swarm.CellFormation.Count; row++)
            {
                for (int cell = 0; cell < this._Swarm.CellFormation[row].CellCount; cell++)
                {
                    Swarmer NewSwarmer = new Swarmer(this, "Swarmer" + this._Swarmers.Count.ToString());
                    NewSwarmer.SetTypeAndSwarmPosition(this._Swarm.CellFormation[row].TypeIndex, row, cell);
                    NewSwarmer.Position = this._Swarm.CellCurrentPosition(row, cell);
                    NewSwarmer.SwarmCellPosition = this._Swarm.CellCurrentPosition(row, cell);
                    this._Swarmers.Add(NewSwarmer);
                    StartFormation(this._Swarmers.Count-1, -1, 0, true);
                }
            }
        }

        #endregion

        /// <summary>
        /// Get the next player into the bottom of the screen
        /// </summary>
        /// <param name="ResetPowers">True if available bullets and shield are reset.</param>
        private void StartNewPlayerLife(bool ResetPowers)
        {
            // The flame starts at the bottom centre of the player's frame and points along +Y,
            // down the screen.
            this._Player.StartNewLife(ResetPowers);
            _PlayerEngineSystemIndex = _Particles.InitiateFlameBurst("FX_Fireball", 1, 5, this._Player.Position + new Vector2(0, this._Player.FrameSize.Y / 2),
                        MathHelper.PiOver2, true);
        }

        /// <summary>
        /// Determine if the player system gets flames or not
        /// </summary>
        private void UpdatePlayerEngineTrail()
        {
            // Once the player is in play in these states, turn the engine flames off
            if (CurrentGame.LevelStyle == GameData.LevelType.Normal ||
                CurrentGame.LevelStyle == GameData.LevelType.Boss || (CurrentGame.LevelStyle == GameData.LevelType.Chase && CurrentGame.LevelComplete))
            {
                // In Normal and Boss levels, and in Chase after the level is complete, the flame
                // is removed once the player is in play. During Chase play it keeps burning.
                if (_Player.State == Player.PlayState.InPlay && _PlayerEngineSystemIndex > -1)
                {
                    _Particles.DeactivateEmitter(_PlayerEngineSystemIndex);
                    _PlayerEngineSystemIndex = -1;
                }
            }

            // Update emitter position or stop parameters as needed
            if (_PlayerEngineSystemIndex > -1)
            {
                // A living player's flame follows the next position, the current position plus
                // velocity; a dying player's flame is stopped.
                if (_Player.State != Player.PlayState.Dying)
                    _Particles.UpdatePositionAndDirection(_PlayerEngineSystemIndex, _Player.Position + _Player.Velocity + 
                            new Vector2(0, this._Player.FrameSize.Y /2), MathHelper.PiOver2);
                else
                {
                    _Particles.DeactivateEmitter(_PlayerEngineSystemIndex);
                    _PlayerEngineSystemIndex = -1;
                }
            }
        }

        /// <summary>
        /// Handle the jump to the next level state
        /// </summary>
        private void EndLevel()
        {
            // Setting ExitingPlay keeps UpdatePlayerEngineTrail from removing the new flame, and
            // CheckAndHandleTimedEvents starts the next level once the player's CompletedExit is
            // set.
            _Player.State = Player.PlayState.ExitingPlay;
            _PlayerEngineSystemIndex = _Particles.InitiateFlameBurst("FX_Fireball", 1, 5, _Player.Position + new Vector2(0, this._Player.FrameSize.Y / 2),
                        MathHelper.PiOver2, true);
            AudioHandler.PlaySound("Blastoff");
            // All prompts are cleared before the two exit messages are shown for 200 each.
            _StatusPanel.DisableAllPrompts();
            _StatusPanel.SetPromptDisplayed("Level Clear",200);
            _StatusPanel.SetPromptDisplayed("Blast Off for Next Zone!", 200);
        }

        /// <summary>
        /// End game and maybe show leaderboard scene
        /// </summary>
        /// <param name="CheckForHighScore">True if this should check and display leaderboard.  False if aborted.</param>
        private void EndGame(bool CheckForHighScore)
        {
            // Stops tilt input and marks a clean exit so HandleTombstone writes no state. The name
            // entry scene opens if any leaderboard ranks the score, otherwise the title scene.
            bool leaderboardDisplay = false;
            this.Input.StopAccelerometer();
            _CleanExitCall = true;
            if (CheckForHighScore)
            {
                foreach (KeyValuePair<string, Leaderboard> board in this.Owner.Leaderboards)
                    leaderboardDisplay |= (board.Value.BoardRank(CurrentGame.Score) > -1);
            }
            // Credits are refreshed before the scene switch on both paths.
            this.Owner.CreditManager.Refresh();
            if (leaderboardDisplay)
                ((SceneHandler)this.Game.Services.GetService(typeof(SceneHandler))).ActivateScene("NameEntryScene");
            else
                ((SceneHandler)this.Game.Services.GetService(typeof(SceneHandler))).ActivateScene("TitleScene");
        }

        /// <summary>
        /// Handle button press from pause dialog box
        /// </summary>
        /// <param name="ButtonPressed"></param>
        public void HandlePauseDialogClose(string ButtonPressed)
        {
            // "Continue" resumes play. "Quit" zeroes the score and ends without a leaderboard
            // check; any other string leaves Paused unchanged.
            switch (ButtonPressed)
            {
                case "Continue":
                    Paused = false;
                    break;
                case "Quit":
                    this.CurrentGame.Score = 0;
                    EndGame(false);
                    break;
            }
        }
    }
}
