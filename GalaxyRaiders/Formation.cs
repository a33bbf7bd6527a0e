/*
 * Builds random waypoint paths and flies attached swarmers along them as one group, then returns
 * them to their swarm cells. AttackPath holds the waypoints and attached swarmers and saves them
 * as keyed settings. Formation adds a shared position and velocity, which Update steers toward
 * each target in turn and copies to the members. Set up a formation with CreatePath or
 * SetForLevelEntry, then AttachSwarmer, then call Update each frame. After a restore,
 * ReattachSwarmersFollowingRestore turns the saved names back into swarmers. When the run ends,
 * Reset frees the formation for GetFirstAvailable.
 */
using System;
using System.Collections.Generic;

using Microsoft.Xna.Framework;
using Tellenex;
using TelleFen;

namespace GalaxyRaiders
{
    /// <summary>
    /// Holds only path data: the waypoints and the attached swarmers. Its Running is false and its
    /// multiplier is 1; Formation overrides both.
    /// </summary>
    public class AttackPath : StoreableObject
    {
        protected const float EntryPathDistance = 200.0f;
        protected const float EntryZoneTopY = 300.0f;
        public const float EntryZoneHeight = 200.0f;
        protected const float PathZoneMargin = 64.0f;
        public const float AttackZoneTopY = 350.0f;
        public const float AttackZoneHeight = 300.0f;
        /// <summary>
        /// Filled only by RecoverFromRestore and read only by ReattachSwarmersFollowingRestore.
        /// Reset leaves it untouched.
        /// </summary>
        private List<string> _AttachedSwarmerNames;
        protected GameplayScene _Owner;
        protected List<Vector2> _Waypoints;
        protected List<Swarmer> _AttachedSwarmers;
        protected int _TotalOnPath;

        public virtual bool Running
        {
            get { return false; }
        }
        public virtual int ScoreMultiplier
        {
            get { return 1; }
        }
        public int RemainingOnPath
        {
            get;
            set;
        }

        /// <summary>
        /// Returns (-1, -1) when there are no waypoints instead of throwing.
        /// </summary>
        public Vector2 FirstWaypoint
        {
            get
            {
                if (_Waypoints.Count > 0)
                {
                    return _Waypoints[0];
                }
                return -Vector2.One;
            }
        }

        /// <summary>
        /// The lists must exist before Reset runs. Reset is virtual, so for a Formation the
        /// override also runs here, before the Formation constructor body, and leaves the waypoint
        /// index at -1.
        /// </summary>
        public AttackPath(GameplayScene Owner, string ObjectName)
            : base(ObjectName, "Tellenex_Raiders_GameState")
        {
            _Owner = Owner;
            _Waypoints = new List<Vector2>();
            _AttachedSwarmers = new List<Swarmer>();
            _AttachedSwarmerNames = new List<string>();
            Reset();
        }

        public virtual void Reset()
        {
            _Waypoints.Clear();
            _AttachedSwarmers.Clear();
            _TotalOnPath = 0;
            RemainingOnPath = 0;
        }

        /// <summary>
        /// Flattens the path into numbered keys. For two waypoints these are WP_Count=2, WP_0X,
        /// WP_0Y, WP_1X and WP_1Y. Swarmers are saved only by ObjectName, under AS_0Name, AS_1Name
        /// and so on.
        /// </summary>
        public override void PrepareForStorage()
        {
            base.PrepareForStorage();

            // Store waypoints
            AddStoredSetting("WP_Count", _Waypoints.Count);
            for (int wpIndex = 0; wpIndex < _Waypoints.Count; ++wpIndex)
            {
                AddStoredSetting("WP_" + wpIndex + "X", _Waypoints[wpIndex].X);
                AddStoredSetting("WP_" + wpIndex + "Y", _Waypoints[wpIndex].Y);
            }

            // Store swarmer names
            AddStoredSetting("AS_Count", _AttachedSwarmers.Count);
            for (int asIndex = 0; asIndex < _AttachedSwarmers.Count; ++asIndex)
            {
                AddStoredSetting("AS_" + asIndex + "Name", _AttachedSwarmers[asIndex].ObjectName);
            }
        }

        /// <summary>
        /// Rebuilds the waypoints from the same keys but only collects swarmer names. The swarmer
        /// objects stay detached until ReattachSwarmersFollowingRestore receives the live list.
        /// </summary>
        public override void RecoverFromRestore()
        {
            base.RecoverFromRestore();

            // Recover waypoints
            _Waypoints.Clear();
            for (int wpIndex = 0; wpIndex < GetStoredSetting<int>("WP_Count"); ++wpIndex)
            {
                _Waypoints.Add(new Vector2(
                    GetStoredSetting<float>("WP_" + wpIndex + "X"),
                    GetStoredSetting<float>("WP_" + wpIndex + "Y")));
            }

            // Recover swarmer names
            _AttachedSwarmerNames.Clear();
            for (int asIndex = 0; asIndex < GetStoredSetting<int>("AS_Count"); ++asIndex)
            {
                _AttachedSwarmerNames.Add(GetStoredSetting<string>("AS_" + asIndex + "Name"));
            }
        }

        /// <summary>
        /// Offscreen ends sit at x = width/2 + width/1.8 × a random sign. For a width of 480 and a
        /// sign of ±1 that is 240 ± 266.7, past the left or right edge, with y between 0 and
        /// AttackZoneTopY.
        /// </summary>
        public void CreatePath(float Distance, float TopY, float ZoneHeight, bool StartOffscreen, bool EndOffscreen)
        {
            _Waypoints.Clear();

            // Sums squared segment lengths against Distance squared. With Distance 200 the target
            // is 40000, so two segments of about 158 units (25000 each) end the loop.
            float total = 0.0f;

            // Establish starting waypoint offscreen
            if (StartOffscreen)
            {
                // Enter from top of screen
                _Waypoints.Add(new Vector2(Constants.ScreenWidth / 2.0f + Constants.ScreenWidth / 1.8f * Utility.GetNextRandomSign(false), Utility.GetNextRandom(0.0f, AttackZoneTopY)));
            }

            // Create random path within the prescribed zone
            while (total < Distance * Distance)
            {
                _Waypoints.Add(new Vector2(Utility.GetNextRandom(PathZoneMargin, Constants.ScreenWidth - 128.0f), Utility.GetNextRandom(TopY, TopY + ZoneHeight)));
                // A lone first point has no segment to measure. With StartOffscreen, the leg from
                // the entry point does count. A Distance of zero or less adds no in-zone points at
                // all.
                if (_Waypoints.Count > 1)
                {
                    total += Vector2.DistanceSquared(_Waypoints[_Waypoints.Count - 1], _Waypoints[_Waypoints.Count - 2]);
                }
            }

            // Establish ending waypoint offscreen
            if (EndOffscreen)
            {
                // Exit from top of screen
                _Waypoints.Add(new Vector2(Constants.ScreenWidth / 2.0f + Constants.ScreenWidth / 1.8f * Utility.GetNextRandomSign(false), Utility.GetNextRandom(0.0f, AttackZoneTopY)));
            }
        }

        public virtual void AttachSwarmer(Swarmer ToAttach)
        {
            _AttachedSwarmers.Add(ToAttach);
            ToAttach.AttachedToSwarm = false;
            ToAttach.LastAttackPath = this;
            RemainingOnPath = _AttachedSwarmers.Count;
        }

        /// <summary>
        /// Matches the live swarmers by ObjectName, so names must be unique and unchanged across
        /// the save. Matches are appended without clearing the list first.
        /// </summary>
        public void ReattachSwarmersFollowingRestore(List<Swarmer> Swarmers)
        {
            int remaining = 0;
            for (int index = 0; index < Swarmers.Count; ++index)
            {
                if (_AttachedSwarmerNames.Contains(Swarmers[index].ObjectName))
                {
                    _AttachedSwarmers.Add(Swarmers[index]);
                    Swarmers[index].AttachedToSwarm = false;
                    Swarmers[index].LastAttackPath = this;
                    // Only visible swarmers count as remaining, while all matched swarmers count
                    // toward the total. Swarmers lost before the save therefore still raise the
                    // multiplier.
                    if (Swarmers[index].Visible)
                    {
                        ++remaining;
                    }
                }
            }
            RemainingOnPath = remaining;
            _TotalOnPath = _AttachedSwarmers.Count;
        }
    }

    public class Formation : AttackPath
    {
        public const int MaximumRunningInGame = 4;
        public const int MaximumSupportUnits = 2;
        public const int DelayBetweenEntryFormations = 2;
        public const float AttackPathDistance = 500.0f;
        /// <summary>
        /// -1 means idle; 0 to Count-1 selects a waypoint. Count means the group is heading for the
        /// lead swarmer's swarm cell, and anything beyond Count ends the run.
        /// </summary>
        private int _CurrentWaypointIndex;
        private int _UpdatesToStart;
        private Vector2 _Position;
        private Vector2 _Velocity;
        /// <summary>
        /// Set false after advancing if the group is still moving away from the new target. This
        /// stops the rising distance during the turn from counting as another waypoint passed.
        /// </summary>
        private bool _DirectionCorrect;
        private bool _AwardBonus;

        public override bool Running
        {
            get { return _CurrentWaypointIndex > -1; }
        }
        /// <summary>
        /// One plus the swarmers no longer remaining. For example, 5 attached with 2 remaining
        /// gives 4. The Max keeps the result at least 1.
        /// </summary>
        public override int ScoreMultiplier
        {
            get
            {
                if (_AwardBonus)
                {
                    return Math.Max(0, _TotalOnPath - RemainingOnPath) + 1;
                }
                return 1;
            }
        }

        public Formation(GameplayScene Owner, string ObjectName)
            : base(Owner, ObjectName)
        {
        }

        public void Update()
        {
            _UpdatesToStart = Math.Max(0, _UpdatesToStart - 1);

            if (_UpdatesToStart < 1 && _CurrentWaypointIndex > -1 && _AttachedSwarmers.Count > 0)
            {
                // Determine distance to target waypoint at the start of the update
                Vector2 target = _AttachedSwarmers[0].SwarmCellPosition;
                // Once the index reaches the waypoint count, the target becomes the lead swarmer's
                // swarm cell.
                if (_CurrentWaypointIndex < _Waypoints.Count)
                {
                    target = _Waypoints[_CurrentWaypointIndex];
                }
                float distSqr = Vector2.DistanceSquared(target, _Position);

                // Set new velocity
                _Velocity += Vector2.Normalize(target - _Position);
                // Each update adds a unit vector toward the target, so turns take several updates.
                // Speed is capped at the game's formation attack velocity, compared squared.
                if (_Velocity.LengthSquared() > _Owner.CurrentGame.SwarmerFormationAttackVelocity * _Owner.CurrentGame.SwarmerFormationAttackVelocity)
                {
                    _Velocity = Vector2.Normalize(_Velocity) * _Owner.CurrentGame.SwarmerFormationAttackVelocity;
                }
                _Position += _Velocity;

                // Set velocity of each attached swarmer
                for (int swarmerIndex = 0; swarmerIndex < _AttachedSwarmers.Count; ++swarmerIndex)
                {
                    // Every active member gets the same velocity, so the formation keeps its
                    // shape.
                    if (_AttachedSwarmers[swarmerIndex].Active)
                    {
                        _AttachedSwarmers[swarmerIndex].Velocity = _Velocity;
                    }
                }

                // Check whether or not waypoint is reached
                if (Vector2.DistanceSquared(target, _Position) > distSqr)
                {
                    // The distance grew, so the target was passed. For example, squared distances
                    // of 16, 4, then 49 advance the index on the third update, but only if the
                    // group had been closing in.
                    if (_DirectionCorrect)
                    {
                        // Progress toward next waypoint
                        ++_CurrentWaypointIndex;

                        // Check for completion
                        if (_CurrentWaypointIndex > _Waypoints.Count)
                        {
                            // RESET VELOCITY FOR ALL SWARM MEMBERS AND HANDOVER TO SWARM
                            for (int swarmerIndex = 0; swarmerIndex < _AttachedSwarmers.Count; ++swarmerIndex)
                            {
                                // Hands each swarmer back to the swarm at rest. Reset then sets
                                // the index to -1 and empties the lists, which makes this
                                // formation available again.
                                _AttachedSwarmers[swarmerIndex].AttachedToSwarm = true;
                                _AttachedSwarmers[swarmerIndex].Velocity.X = 0.0f;
                                _AttachedSwarmers[swarmerIndex].Velocity.Y = 0.0f;
                            }
                            Reset();
                        }
                        else
                        {
                            // Determine distance to next waypoint at start of next progression
                            target = _AttachedSwarmers[0].SwarmCellPosition;
                            if (_CurrentWaypointIndex < _Waypoints.Count)
                            {
                                target = _Waypoints[_CurrentWaypointIndex];
                            }
                            // Asks whether one more step at the current velocity would bring the
                            // group closer. If not, the group must first close in before it can
                            // pass this target.
                            _DirectionCorrect = Vector2.DistanceSquared(target, _Position) > Vector2.DistanceSquared(target, _Position + _Velocity);
                        }
                    }
                }
                else
                {
                    // Direction correct in any case
                    _DirectionCorrect = true;
                }
            }
        }

        /// <summary>
        /// _TotalOnPath is not saved; ReattachSwarmersFollowingRestore rebuilds it.
        /// </summary>
        public override void PrepareForStorage()
        {
            base.PrepareForStorage();

            // Store parameters
            AddStoredSetting("WPIndex", _CurrentWaypointIndex);
            AddStoredSetting("StartUD", _UpdatesToStart);
            AddStoredSetting("XPos", _Position.X);
            AddStoredSetting("YPos", _Position.Y);
            AddStoredSetting("XVel", _Velocity.X);
            AddStoredSetting("YVel", _Velocity.Y);
            AddStoredSetting("DrcOK", _DirectionCorrect);
            AddStoredSetting("Bonus", _AwardBonus);
        }

        public override void RecoverFromRestore()
        {
            base.RecoverFromRestore();

            // Recover parameters
            _CurrentWaypointIndex = GetStoredSetting<int>("WPIndex");
            _UpdatesToStart = GetStoredSetting<int>("StartUD");
            _Position.X = GetStoredSetting<float>("XPos");
            _Position.Y = GetStoredSetting<float>("YPos");
            _Velocity.X = GetStoredSetting<float>("XVel");
            _Velocity.Y = GetStoredSetting<float>("YVel");
            _DirectionCorrect = GetStoredSetting<bool>("DrcOK");
            _AwardBonus = GetStoredSetting<bool>("Bonus");
        }

        public void CreatePath(float Distance, float TopY, float ZoneHeight)
        {
            CreatePath(Distance, TopY, ZoneHeight, false, false);
            _CurrentWaypointIndex = 0;
            _DirectionCorrect = true;
            _AwardBonus = true;
        }

        /// <summary>
        /// Needs the path built first, because snapping reads waypoint 0.
        /// </summary>
        public void AttachSwarmer(Swarmer ToAttach, bool SnapToFirstWaypoint)
        {
            base.AttachSwarmer(ToAttach);

            // The first swarmer fixes the formation's position. Either both are placed on waypoint
            // 0, or the formation takes the swarmer's current position.
            if (_AttachedSwarmers.Count == 1)
            {
                if (SnapToFirstWaypoint)
                {
                    _Position = _Waypoints[0];
                    ToAttach.Position = _Waypoints[0];
                }
                else
                {
                    _Position = _AttachedSwarmers[0].Position;
                }
            }
            else
            {
                // Set position for newly attached member
                if (SnapToFirstWaypoint)
                {
                    // Offsets a new member from the leader by the difference in swarm cells.
                    // Leader cell (100, 50), new cell (132, 50) and leader at (-26, 120) place it
                    // at (6, 120).
                    ToAttach.Position = _AttachedSwarmers[0].Position + (ToAttach.SwarmCellPosition - _AttachedSwarmers[0].SwarmCellPosition);
                }
            }

            _TotalOnPath = _AttachedSwarmers.Count;
        }

        /// <summary>
        /// Position, velocity and _DirectionCorrect keep their old values.
        /// </summary>
        public override void Reset()
        {
            _CurrentWaypointIndex = -1;
            _UpdatesToStart = 0;
            _AwardBonus = false;
            base.Reset();
        }
        /// <summary>
        /// Waypoint 0 lies offscreen and the rest lie in the entry zone. Starting at index 1 makes
        /// swarmers snapped to waypoint 0 fly in toward the first in-zone point. No bonus applies,
        /// and StartDelay counts updates.
        /// </summary>
        public void SetForLevelEntry(int StartDelay)
        {
            CreatePath(EntryPathDistance, EntryZoneTopY, EntryZoneHeight, true, false);

            _CurrentWaypointIndex = 1;
            _UpdatesToStart = StartDelay;
            _AwardBonus = false;
        }

        public static int RunningFormationCount(List<Formation> Formations)
        {
            int result = 0;
            for (int index = 0; index < Formations.Count; ++index)
            {
                if(Formations[index].Running)
                {
                    ++result;
                }
            }
            return result;
        }

        /// <summary>
        /// Returns the first idle formation's index, or -1 when the list is empty or all formations
        /// are running.
        /// </summary>
        public static int GetFirstAvailable(List<Formation> Formations)
        {
            int result = -1;
            for (int index = 0; index < Formations.Count; ++index)
            {
                if (!Formations[index].Running)
                {
                    result = index;
                    break;
                }
            }

            return result;
        }
    }
}
