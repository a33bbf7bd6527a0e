/*
 * Emitter keeps a pool of Particle objects and fires them in bursts from an origin. Each particle
 * gets random start, speed, change, lifespan and tint values taken from ranges the setters store.
 * Initialise comes first: it sizes the pool, clears particles and resets the ranges, after which
 * the Set methods adjust them and Activate starts emission. Update counts down a start delay, then
 * fires a burst every BurstDelay updates until BurstCount bursts have gone. When Persistant is
 * set, bursts continue until PersistDuration updates have passed, with no limit if that is -1.
 * Every particle is updated on each call, and Running stays true until emission stops and no
 * particle is active.
 */
using System;
using Microsoft.Xna.Framework;

namespace TelleFen
{
    // Emitter fires bursts of Particles from an origin point, as set up through the ParticleSystem that pools it.
    public class Emitter
    {
        #region Attributes
        private Scene _Owner;
        /// <summary>
        /// Starts as an empty array, so the loops over it do nothing before Initialise.
        /// </summary>
        private Particle[] _Particles;

        // Burst settings: how many particles a burst fires, how many bursts, and the updates between them.
        private int _ParticlesPerBurst;
        private Color[] _Tints;
        private int _BurstCount;
        private int _BurstDelay;
        private Point _LifespanRange;

        // Position, direction and the random ranges each particle starts with.
        private Vector2 _Origin;
        private float _Angle;
        /// <summary>
        /// Half-width of the spread: each particle's angle is _Angle plus a random value between
        /// -_Sweep and _Sweep.
        /// </summary>
        private float _Sweep;
        private Vector2 _RotationRange;
        private Vector2 _ScaleRange;
        private Vector2 _MoveSpeedRange;
        private Vector2 _SpinSpeedRange;
        private Vector2 _ScaleSpeedRange;
        private Vector2 _MoveSpeedChangeRange;
        private Vector2 _SpinSpeedChangeRange;
        private Vector2 _ScaleSpeedChangeRange;

        // Rendering settings.
        private string _TextureName;
        private int _LayerIndex;
        private float _StartAlpha;
        private float _MiddleAlpha;
        private float _EndAlpha;
        private float _AlphaSplit;

        // Running state.
        private bool _Emitting;
        private int _StartDelay;
        private int _BurstsFired;
        private int _UpdatesToNextBurst;
        /// <summary>
        /// Counts down from PersistDuration, copied at Activate.
        /// </summary>
        private int _PersistRemaining;
        #endregion

        #region Properties
        /// <summary>
        /// When set, bursts are not counted against BurstCount, and only PersistDuration or
        /// Deactivate ends emission.
        /// </summary>
        public bool Persistant { get; set; }
        /// <summary>
        /// A value of -1 means no time limit.
        /// </summary>
        public int PersistDuration { get; set; }
        /// <summary>
        /// The sound is played once for each burst whenever this is not empty.
        /// </summary>
        public string AudioTrigger { get; set; }
        /// <summary>
        /// Copied into each particle when it is fired, so a change affects only particles fired
        /// afterwards.
        /// </summary>
        public Vector2 GravityDirection { get; set; }
        public Vector2 Origin { get { return _Origin; } }

        // Running while it still emits, or while any of its particles live.
        public bool Running
        {
            get
            {
                if (_Emitting) return true;
                for (int Counter = 0; Counter < _Particles.Length; Counter++)
                    if (_Particles[Counter].Active) return true;
                return false;
            }
        }
        #endregion

        #region Setup Methods
        // Index is the emitter's place in its ParticleSystem's pool.
        public Emitter(Scene Owner, int Index)
        {
            _Owner = Owner;
            _Particles = new Particle[0];
        }

        // Rebuilds the emitter for a new run, clearing every other setting.
        public void Initialise(int TotalParticles, int ParticlesPerBurst, Color[] Tints, int BurstCount, int BurstDelay,
            Point LifespanRange)
        {
            // Existing particles are reused when the size matches; a different size builds a new
            // pool.
            if (_Particles.Length != TotalParticles)
            {
                _Particles = new Particle[TotalParticles];
                for (int Counter = 0; Counter < TotalParticles; Counter++) _Particles[Counter] = new Particle(_Owner);
            }
            // Runs after sizing, so reused particles from an earlier run are cleared too.
            Shutdown();

            _ParticlesPerBurst = ParticlesPerBurst;
            _Tints = Tints;
            _BurstCount = BurstCount;
            _BurstDelay = BurstDelay;
            _LifespanRange = LifespanRange;

            // These defaults overwrite any earlier ranges, so callers set their own values after
            // Initialise: origin at zero with no sweep, scale 1, no movement or spin, and change
            // values of 1.
            SetPositionAndDirection(Vector2.Zero, 0, 0);
            SetStartRanges(Vector2.Zero, Vector2.One);
            SetSpeedRanges(Vector2.Zero, Vector2.Zero, Vector2.One);
            SetSpeedChangeRanges(Vector2.One, Vector2.One, Vector2.One);
            Persistant = false;
            PersistDuration = -1;
            AudioTrigger = "";
            GravityDirection = Vector2.Zero;
        }

        public void SetPositionAndDirection(Vector2 OriginPoint, float CentreLineAngle, float Sweep)
        {
            _Origin = OriginPoint;
            _Angle = CentreLineAngle;
            _Sweep = Sweep;
        }

        public void SetStartRanges(Vector2 RotationRange, Vector2 ScaleRange)
        {
            _RotationRange = RotationRange;
            _ScaleRange = ScaleRange;
        }

        public void SetSpeedRanges(Vector2 MoveSpeedRange, Vector2 SpinSpeedRange, Vector2 ScaleSpeedRange)
        {
            _MoveSpeedRange = MoveSpeedRange;
            _SpinSpeedRange = SpinSpeedRange;
            _ScaleSpeedRange = ScaleSpeedRange;
        }

        public void SetSpeedChangeRanges(Vector2 MoveSpeedChangeRange, Vector2 SpinSpeedChangeRange,
            Vector2 ScaleSpeedChangeRange)
        {
            _MoveSpeedChangeRange = MoveSpeedChangeRange;
            _SpinSpeedChangeRange = SpinSpeedChangeRange;
            _ScaleSpeedChangeRange = ScaleSpeedChangeRange;
        }

        public void SetRenderingValues(string TextureName, int LayerIndex, float StartAlpha, float MiddleAlpha,
            float EndAlpha, float AlphaSplit)
        {
            _TextureName = TextureName;
            _LayerIndex = LayerIndex;
            _StartAlpha = StartAlpha;
            _MiddleAlpha = MiddleAlpha;
            _EndAlpha = EndAlpha;
            _AlphaSplit = AlphaSplit;
        }
        #endregion

        #region Running Methods
        // Starts emitting once StartDelay updates have passed.
        public void Activate(int StartDelay)
        {
            // Particles already active are left running.
            _StartDelay = StartDelay;
            _BurstsFired = 0;
            // Zero makes the first burst fire on the first update after the delay, because
            // decrementing it gives -1, which is below 1.
            _UpdatesToNextBurst = 0;
            _PersistRemaining = PersistDuration;
            _Emitting = true;
        }

        // Stops new bursts; the particles already out live on.
        public void Deactivate()
        {
            _Emitting = false;
        }

        // Stops new bursts and removes every particle.
        public void Shutdown()
        {
            _Emitting = false;
            for (int Counter = 0; Counter < _Particles.Length; Counter++) _Particles[Counter].Reset();
        }

        // Moves the origin and the particles already out with it, and turns the direction of new ones.
        public void UpdatePositionAndDirection(Vector2 Location, float Angle)
        {
            // Active particles shift by the origin's change, so moving from (10,0) to (15,0) moves
            // each one by (5,0); inactive particles get the origin when they are fired.
            for (int Counter = 0; Counter < _Particles.Length; Counter++)
                if (_Particles[Counter].Active) _Particles[Counter].UpdatePosition(Location - _Origin);
            _Origin = Location;
            _Angle = Angle;
        }

        public void Update()
        {
            if (_Emitting)
            {
                // With StartDelay 2 and BurstDelay 3, updates 1 and 2 use up the delay, update 3
                // fires, updates 4 and 5 count 2 and 1, and update 6 fires again.
                if (_StartDelay > 0) _StartDelay--;
                else if (--_UpdatesToNextBurst < 1)
                {
                    Burst();
                    _UpdatesToNextBurst = _BurstDelay;
                    // A non-persistent emitter stops after BurstCount bursts; with BurstCount 1 it
                    // fires once.
                    if (!Persistant && ++_BurstsFired >= _BurstCount) _Emitting = false;
                }

                // This countdown also runs during the start delay, so a PersistDuration of 5 with
                // StartDelay 3 leaves two updates of bursting.
                if (Persistant && PersistDuration > -1 && --_PersistRemaining < 1) _Emitting = false;
            }

            // Particles keep updating after emission stops, so those already out finish their
            // lifespans.
            for (int Counter = 0; Counter < _Particles.Length; Counter++) _Particles[Counter].Update();
        }

        public void Draw(int LayerIndex)
        {
            for (int Counter = 0; Counter < _Particles.Length; Counter++) _Particles[Counter].Draw(LayerIndex);
        }

        // Fires one burst from the free particles of the pool.
        private void Burst()
        {
            int Fired = 0;
            // Takes the first inactive particles in array order; if fewer are free than
            // ParticlesPerBurst, the burst is smaller, and a full pool fires none.
            for (int Counter = 0; Counter < _Particles.Length && Fired < _ParticlesPerBurst; Counter++)
            {
                Particle Next = _Particles[Counter];
                if (Next.Active) continue;

                // The direction is the centre angle plus the random spread, and the length is a
                // random speed from the move range.
                Vector2 Movement = Utility.AngledNormal(_Angle + Utility.GetNextRandom(-_Sweep, _Sweep)) * Utility.GetNextRandom(_MoveSpeedRange);
                Next.SetStartValues(_Origin, Utility.GetNextRandom(_RotationRange), Utility.GetNextRandom(_ScaleRange));
                Next.SetSpeedValues(Movement.X, Movement.Y, Utility.GetNextRandom(_SpinSpeedRange), Utility.GetNextRandom(_ScaleSpeedRange));
                Next.SetSpeedChangeValues(Utility.GetNextRandom(_MoveSpeedChangeRange), Utility.GetNextRandom(_SpinSpeedChangeRange),
                    Utility.GetNextRandom(_ScaleSpeedChangeRange));
                Next.SetLifespan(Utility.GetNextRandom(_LifespanRange.X, _LifespanRange.Y + 1));
                // The tint is a random blend between the first and last Tints entries, so middle
                // entries have no effect and a single entry gives that colour.
                Next.SetRenderingValues(_TextureName, _LayerIndex, Color.Lerp(_Tints[0], _Tints[_Tints.Length - 1], Utility.GetNextRandom(1f)),
                    _StartAlpha, _MiddleAlpha, _EndAlpha);
                Next.GravityDirection = GravityDirection;
                Next.Activate(_AlphaSplit);
                Fired++;
            }

            // The sound plays even when no particle was free to fire.
            if (!String.IsNullOrEmpty(AudioTrigger)) AudioHandler.PlaySound(AudioTrigger);
        }
        #endregion
    }
}
