/*
 * Drives a group of swarmers along a shared list of waypoints. Each attached swarmer is placed on
 * the first waypoint and given its own progress record, keyed by its object name, with a start
 * delay that grows by five updates per member so they launch in a line. Each Update steers every
 * started member toward its current waypoint and advances it once it stops approaching that point,
 * resetting the swarmer after the last one. The progress records are saved and restored alongside
 * the base path state.
 */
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
    /// Represents a collection of swarmers that are flying a path some with some structure together
    /// </summary>
    public class Wave : AttackPath
    {
        /// <summary>
        /// The moment that any waves will start should be staggered some amount
        /// </summary>
        public const int InterMemberStartDelayUpdates = 5;
        /// <summary>
        /// Multiplier applied to the swarmer speed during wave attacks
        /// </summary>
        public const float SwarmerSpeedModifier = 1.5f;
        /// <summary>
        /// The distance in pixels that each wave will require that much area to generate
        /// </summary>
        public const float AttackPathDistance = 500f;
        /// <summary>
        /// GameData.WaveSwarmerCount uses these as min(8, 5 + Level / 5): level 12 gives 7
        /// swarmers, and any level from 15 up gives 8.
        /// </summary>
        public const int SwarmerCountBase = 5;
        public const int SwarmerCountMax = 8;
        /// <summary>
        /// In chase levels GameData starts a wave only while the stage duration plus this value is
        /// below 900 plus the level, so no waves launch in the last 150 updates of the stage.
        /// </summary>
        public const int LastLaunchUpdate = 150;

        private Dictionary<string, WaveMemberStats> _MemberStats;

        /// <summary>
        /// True while at least one attached swarmer is active and still on this wave. Swarmers that
        /// have moved to another path no longer keep it running, and a wave with no swarmers is not
        /// running.
        /// </summary>
        public override bool Running
        {
            get 
            {
                bool On = false;
                for (int i = 0; i < _AttachedSwarmers.Count; i++)
                    On |= (_AttachedSwarmers[i].Active && _AttachedSwarmers[i].LastAttackPath == this);
                return On;
            }
        }

        /// <summary>
        /// Counts active attached swarmers, whether or not they are still on this path: none or one
        /// gives 8, two or three give 4, four or more give 2.
        /// </summary>
        public override int ScoreMultiplier
        {
            get 
            {
                int RemainingSwarmers = 0;
                for (int i = 0; i < _AttachedSwarmers.Count; i++)
                    if (_AttachedSwarmers[i].Active)
                        RemainingSwarmers++;

                if (RemainingSwarmers < 2)
                    return 8;
                else if (RemainingSwarmers > 3)
                    return 2;
                else
                    return 4;
            }
        }

        public Wave(GameplayScene Owner, string ObjectName)
            : base(Owner, ObjectName)
        {
            _MemberStats = new Dictionary<string, WaveMemberStats>();
        }

        public void Update()
        {
            for (int i = 0; i < _AttachedSwarmers.Count; i++)
                if (_AttachedSwarmers[i].Active && _AttachedSwarmers[i].LastAttackPath == this)
                {
                    // WaveMemberStats is a class, so Stats is the same object as the dictionary
                    // entry, and the decrement below changes the stored delay.
                    WaveMemberStats Stats = _MemberStats[_AttachedSwarmers[i].ObjectName];
                    if (--Stats.UpdatesToStart < 1)
                    {
                        _MemberStats[_AttachedSwarmers[i].ObjectName].UpdatesToStart = 0;
                        Vector2 Next = _Waypoints[_MemberStats[_AttachedSwarmers[i].ObjectName].WaypointIndex];
                        float DistToNextBefore = Vector2.DistanceSquared(Next, _AttachedSwarmers[i].Position);
                        // Adds a unit vector toward the waypoint each update so the swarmer turns
                        // gradually, then caps the speed at the wave attack velocity by comparing
                        // squared lengths.
                        _AttachedSwarmers[i].Velocity += Vector2.Normalize(Next - _AttachedSwarmers[i].Position); 
                        if (_AttachedSwarmers[i].Velocity.LengthSquared() > 
                            _Owner.CurrentGame.SwarmerWaveAttackVelocity * _Owner.CurrentGame.SwarmerWaveAttackVelocity)
                            _AttachedSwarmers[i].Velocity = 
                                Vector2.Normalize(_AttachedSwarmers[i].Velocity) * _Owner.CurrentGame.SwarmerWaveAttackVelocity;
                        // If the next step would end farther from the waypoint than now, the
                        // swarmer has passed it. The index advances only when DirectionCorrect
                        // shows it had been approaching, so a swarmer still turning toward its
                        // target is not skipped ahead.
                        if (Vector2.DistanceSquared(Next, _AttachedSwarmers[i].Position + _AttachedSwarmers[i].Velocity) > DistToNextBefore)
                        {
                            if (_MemberStats[_AttachedSwarmers[i].ObjectName].DirectionCorrect)
                            {
                                if (++Stats.WaypointIndex < _Waypoints.Count)
                                {
                                    Next = _Waypoints[_MemberStats[_AttachedSwarmers[i].ObjectName].WaypointIndex];
                                    // For the new waypoint, DirectionCorrect records whether the
                                    // current velocity already closes on it; if not, the swarmer
                                    // must turn toward it before a later pass can advance the
                                    // index.
                                    _MemberStats[_AttachedSwarmers[i].ObjectName].DirectionCorrect = 
                                        Vector2.DistanceSquared(Next, _AttachedSwarmers[i].Position) > 
                                        Vector2.DistanceSquared(Next, _AttachedSwarmers[i].Position + _AttachedSwarmers[i].Velocity);
                                }
                                else
                                    _AttachedSwarmers[i].Reset();
                            }
                        }
                        else
                            _MemberStats[_AttachedSwarmers[i].ObjectName].DirectionCorrect = true;
                    }
                }
                
        }

        public override void Reset()
        {
            // The null check lets Reset run before the constructor body has created the
            // dictionary.
            if (_MemberStats != null)
                _MemberStats.Clear();
            base.Reset();
        }


        public override void PrepareForStorage()
        {
            base.PrepareForStorage();
            AddStoredSetting("MS_Count", _MemberStats.Count);
            int Count = 0;
            // Entries are numbered in enumeration order, and each stores the swarmer's name so
            // RecoverFromRestore can rebuild the dictionary by key in any order.
            foreach (KeyValuePair<string, WaveMemberStats> p in _MemberStats)
            {
                AddStoredSetting("MS_" + Count + "ON", p.Key);
                AddStoredSetting("MS_" + Count + "WP", p.Value.WaypointIndex);
                AddStoredSetting("MS_" + Count + "DC", p.Value.DirectionCorrect);
                AddStoredSetting("MS_" + Count + "UD", p.Value.UpdatesToStart);
                Count++;
            }
        }

        public override void RecoverFromRestore()
        {
            base.RecoverFromRestore();
            _MemberStats.Clear();
            for (int i = 0; i < GetStoredSetting<int>("MS_Count"); i++)
            {
                WaveMemberStats Stats = new WaveMemberStats(0);

                Stats.WaypointIndex = GetStoredSetting<int>("MS_" + i + "WP");
                Stats.DirectionCorrect = GetStoredSetting<bool>("MS_" + i + "DC");
                Stats.UpdatesToStart = GetStoredSetting<int>("MS_" + i + "UD");
                _MemberStats.Add(GetStoredSetting<string>("MS_" + i + "ON"), Stats);
            }
        }

        public void CreatePath(float Distance, float TopY, float ZoneHeight)
        {
            CreatePath(Distance, TopY, ZoneHeight, true, true);
        }

        public override void AttachSwarmer(Swarmer ToAttach)
        {
            base.AttachSwarmer(ToAttach);
            ToAttach.Position = _Waypoints[0];
            // The delay uses the count after attaching, so the first member waits 5 updates, the
            // second 10, and so on. The waypoint index starts at 1 because the swarmer already
            // sits on waypoint 0. A duplicate object name throws from Dictionary.Add.
            _MemberStats.Add(ToAttach.ObjectName, new WaveMemberStats(_AttachedSwarmers.Count * InterMemberStartDelayUpdates));
            _TotalOnPath = _AttachedSwarmers.Count;
            RemainingOnPath = _AttachedSwarmers.Count;
        }

        /// <summary>
        /// Finds the first wave that is not running
        /// </summary>
        /// <param name="Waves">The collection of waves</param>
        /// <returns>The index of the first wave that is not running, or -1 if all are running</returns>
        public static int GetFirstAvailable(List<Wave> Waves)
        {
            int Index = -1;
            for (int i = 0; i < Waves.Count; i++)
                if (!Waves[i].Running)
                {
                    Index = i;
                    break;
                }
            return Index;
        }

        private class WaveMemberStats
        {
            public int WaypointIndex;
            public bool DirectionCorrect;
            public int UpdatesToStart;

            public WaveMemberStats(int StartDelay)
            {
                WaypointIndex = 1;
                DirectionCorrect = true;
                UpdatesToStart = StartDelay;
            }
        }
    }
}
